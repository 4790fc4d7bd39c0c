using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using WindowsLegacyApi;

Console.WriteLine($"Physical memory: {Kernel32.GetDevicePhysicalMemoryMb()} MB");
Console.WriteLine($"Architecture: {Kernel32.GetWaRunningArchitecture()}");

// An app's frame and, owned by it, the visible call window that the monitor attaches to.
const uint WS_POPUP = 0x80000000, WS_VISIBLE = 0x10000000;
var frame = CreateWindowExW(0, "Static", "Frame", 0, 0, 0, 1280, 800, 0, 0, 0, 0);
CreateWindowExW(0, "Static", "Call", WS_POPUP | WS_VISIBLE, 100, 100, 640, 480, frame, 0, 0, 0);

using var monitor = new WindowMonitor();
var covered = new Stopwatch();
monitor.WindowObscured += (_, _) => Console.WriteLine($"WindowObscured, {covered.ElapsedMilliseconds} ms after the cover");
monitor.AttachToCurrentAppWindow();

// Another app's window goes over the call window once the monitor has settled.
Thread.Sleep(1500);
covered.Start();
CreateWindowExW(0, "Static", "Another app", WS_VISIBLE, 0, 0, 1920, 1080, 0, 0, 0, 0);
Console.WriteLine("Covered the call window");
Thread.Sleep(1500);

[DllImport("user32.dll", CharSet = CharSet.Unicode)]
static extern nint CreateWindowExW(uint exStyle, string className, string windowName, uint style,
    int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);
