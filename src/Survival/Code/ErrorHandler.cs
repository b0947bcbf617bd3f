using System;
using UnityEngine;

public static class ErrorHandler {
    private static object mutex;
    private static bool hasShownError;

    public static void setup() {
        // setup must run before any error is logged, since the callback locks on this object and a
        // null lock target throws.
        ErrorHandler.mutex = new object();
        ErrorHandler.hasShownError = false;
        Application.logMessageReceivedThreaded += new Application.LogCallback(ErrorHandler.logMessageReceivedThreadedCallback);
    }

    public static void teardown() {
        Application.logMessageReceivedThreaded -= new Application.LogCallback(ErrorHandler.logMessageReceivedThreadedCallback);
    }

    public static void update() {
    }

    private static void logMessageReceivedThreadedCallback(string logEntry, string stackTrace, LogType logType) {
        // Only exceptions, asserts and errors go on; plain logs and warnings return, which also
        // keeps the Debug.Log calls below from re-entering this path.
        if (logType != LogType.Exception && logType != LogType.Assert && logType != LogType.Error) {
            return;
        }
        // The lock lets one failing thread at a time write its report and end the process with
        // exit code 1.
        lock (ErrorHandler.mutex) {
            Debug.Log("FATAL ERRROR");
            Debug.Log(logEntry + "\n" + stackTrace);
            Debug.Log("\n\n");
            Console.Out.Flush();
            Console.Error.Flush();
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 1U);
        }
    }
}
