/*
 * Holds the layouts and callback type that the user32 and kernel32 imports marshal: a memory
 * status block, a window rectangle and the child-window enumeration callback.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsLegacyApi.Internal;

internal static class Types
{
    // The Windows MEMORYSTATUSEX layout, whose size GlobalMemoryStatusEx checks in dwLength.
    [StructLayout(LayoutKind.Sequential)]
    public struct MemStatusEx
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Size comes from the edge difference, so Left 100 and Right 900 give a width of 800.
        /// </summary>
        public int Width => Right - Left;
        public int Height => Bottom - Top;
    }

    /// <summary>
    /// The enumeration stops as soon as the callback returns false.
    /// </summary>
    public delegate bool EnumWindowsCallback(IntPtr hwnd, int lParam);
}
