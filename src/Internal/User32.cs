/*
 * Wraps user32 calls that find windows by point, parent, owner or activity, and read a window's
 * title and screen rectangle, with helpers that give the title as a string and raise an error when
 * the rectangle cannot be read.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsLegacyApi.Internal;

internal static class User32
{
    /// <summary>
    /// Makes GetWindow return the owner window rather than the parent or a sibling.
    /// </summary>
    private const uint GW_OWNER = 4;

    [DllImport("user32.dll")]
    public static extern bool EnumChildWindows(IntPtr parent, Types.EnumWindowsCallback callback, IntPtr lParam = default);

    // System.Drawing.Point holds two ints in order, so it marshals as POINT.
    [DllImport("user32.dll")]
    public static extern IntPtr WindowFromPoint(Point point);

    [DllImport("user32.dll")]
    public static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    public static extern IntPtr GetParent(IntPtr hwnd);

    [DllImport("user32.dll")]
    private static extern IntPtr GetWindow(IntPtr hwnd, uint command);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetWindowRect(IntPtr hwnd, out Types.RECT rect);

    [DllImport("user32.dll")]
    private static extern int GetWindowTextLengthW(IntPtr hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextW(IntPtr hwnd, StringBuilder text, int maxCount);

    public static IntPtr GetOwner(IntPtr hwnd)
    {
        return GetWindow(hwnd, GW_OWNER);
    }

    public static string GetWindowTitleAsString(IntPtr hwnd)
    {
        // The reported length leaves out the terminating null, so the extra slot lets the whole
        // title fit; a window without a title gives capacity 1 and an empty string.
        var title = new StringBuilder(GetWindowTextLengthW(hwnd) + 1);
        GetWindowTextW(hwnd, title, title.Capacity);
        return title.ToString();
    }

    // Throws where the window is gone, so that the monitor keeps its last announced state.
    public static void GetWindowRect(WindowMonitor monitor, IntPtr hwnd, out Types.RECT rect)
    {
        if (!GetWindowRect(hwnd, out rect))
        {
            // With no arguments the exception takes the last Win32 error, which SetLastError on
            // the import keeps.
            throw new Win32Exception();
        }
    }
}
