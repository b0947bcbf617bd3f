using System;
using System.Runtime.InteropServices;

/// <summary>
/// Memory and process helpers, portable: plain managed calls in place of the CRT / Win32 imports.
/// </summary>
public static unsafe class NativeFuncs
{
    public static void memcpy(IntPtr dst, IntPtr src, long n)
    {
        // Takes (dst, src) in C order; Buffer.MemoryCopy takes the source first.
        Buffer.MemoryCopy((void*)src, (void*)dst, n, n);
    }

    public static void memset(IntPtr dst, int val, UIntPtr n)
    {
        // Only the low byte of val is used.
        NativeMemory.Fill((void*)dst, (nuint)n, (byte)val);
    }

    public static IntPtr GetCurrentProcess()
    {
        // The handle is never read, because TerminateProcess ignores it.
        return IntPtr.Zero;
    }

    /// <summary> Ends this process at once with the given exit code (the game only ever terminates itself). </summary>
    public static bool TerminateProcess(IntPtr process, uint exitCode)
    {
        // Flushed first so buffered console output is written before the process exits.
        Console.Out.Flush();
        Console.Error.Flush();
        Environment.Exit((int)exitCode);
        return true;
    }
}
