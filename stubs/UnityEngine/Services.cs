// Stand-in for UnityEngine (Unity engine): Time, Debug, Application, Input, KeyCode, Screen and settings holders.
using System;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame counts as exactly 1/60 s in this stub, unlike Unity, which measures the real
        /// frame time; fixedDeltaTime is also fixed and read-only here, while Unity lets it be set.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 1f / 60f;
        public static float unscaledDeltaTime => 1f / 60f;
        public static float time => (float)Engine.time;
        public static float unscaledTime => (float)Engine.time;
        public static float realtimeSinceStartup => (float)Engine.time;
        public static double realtimeSinceStartupAsDouble => Engine.time;
        public static int frameCount => Engine.frameCount;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message) => write(LogType.Log, str(message), "");
        public static void LogWarning(object message) => write(LogType.Warning, str(message), "");
        public static void LogError(object message) => write(LogType.Error, str(message), Environment.StackTrace);
        /// <summary>
        /// The context object is dropped in this stub, unlike Unity, which uses it to link the
        /// message to that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => logException(exception);
        public static void Assert(bool condition) { if (!condition) write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
        public static void Assert(bool condition, object message) { if (!condition) write(LogType.Assert, str(message), Environment.StackTrace); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);

        static string str(object m) => m == null ? "Null" : (m is StringBuilder sb ? sb.ToString() : m.ToString());

        internal static void logException(Exception e)
        {
            string condition = e.GetType().Name + ": " + e.Message;
            write(LogType.Exception, condition, e.StackTrace ?? "");
            lock (gate) { Console.Error.WriteLine(e.ToString()); Console.Error.Flush(); }
        }

        static void write(LogType type, string condition, string stackTrace)
        {
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Error => "Error: ",
                LogType.Assert => "Assertion failed: ",
                LogType.Exception => "Exception: ",
                _ => "",
            };
            lock (gate) { Console.Out.WriteLine(prefix + condition); Console.Out.Flush(); }
            Application.raiseLog(condition, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static bool isEditor => false;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        public static void Quit() { Engine.quitRequested = true; Engine.exitCode = 0; }
        public static void Quit(int exitCode) { Engine.quitRequested = true; Engine.exitCode = exitCode; }
        /// <summary>
        /// Only logs the URL in this stub, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        [ThreadStatic] static bool inCallback;
        internal static void raiseLog(string condition, string stackTrace, LogType type)
        {
            if (inCallback) return;
            inCallback = true;
            try
            {
                foreach (var ev in new[] { logMessageReceived, logMessageReceivedThreaded })
                    if (ev != null)
                        foreach (LogCallback d in ev.GetInvocationList())
                        {
                            try { d(condition, stackTrace, type); }
                            catch (Exception e) { Console.Error.WriteLine("log handler failed: " + e); }
                        }
            }
            finally { inCallback = false; }
        }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keyHeld(key);
        public static bool GetKeyDown(KeyCode key) => Engine.keyDown(key);
        public static bool GetMouseButtonDown(int button) => Engine.keyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => Engine.keyHeld(KeyCode.Mouse0 + button);
        public static Vector2 mouseScrollDelta => Engine.scroll;
        /// <summary>No mouse moves here, so "Mouse X"/"Mouse Y" are 0; "Horizontal"/"Vertical" follow A/D and S/W.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.S) ? 1f : 0f);
                // An unknown axis name gives 0 in this stub, unlike Unity, which throws for an
                // axis that is not set up.
                default: return 0f;
            }
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the real screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long maxUsedMemory { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;
        public string name => sceneName;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.loadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { sceneName = Engine.activeScene };
    }
}
