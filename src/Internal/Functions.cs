/*
 * Converts a 64-bit handle value to IntPtr, mapping zero to IntPtr.Zero.
 */
using System;

namespace WindowsLegacyApi.Internal;

internal static class Functions
{
    public static IntPtr Int64ToIntPtr(Int64 hwnd)
    {
        if (hwnd != 0)
            return new IntPtr(hwnd);
        else
            return IntPtr.Zero;
    }
}
