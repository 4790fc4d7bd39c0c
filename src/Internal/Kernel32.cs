/*
 * Declares three kernel32 imports: the memory status block, the process and native machine types
 * for a process handle, and a handle to the current process.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsLegacyApi.Internal;

internal static class Kernel32
{
    [DllImport("kernel32.dll")]
    public static extern bool GlobalMemoryStatusEx(ref Types.MemStatusEx buffer);

    [DllImport("kernel32.dll")]
    public static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetCurrentProcess();
}
