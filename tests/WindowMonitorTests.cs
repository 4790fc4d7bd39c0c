using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace WindowsLegacyApi.Tests;

// The tests share the stand-in's one screen, so they stay in this class and run one at a time.
public class WindowMonitorTests : IDisposable
{
    private const uint WS_CHILD = 0x40000000, WS_POPUP = 0x80000000, WS_VISIBLE = 0x10000000;
    // Long enough for the first (not obscured) state to be announced, or for a cover to count.
    private const int PastTheDelay = 1600;

    private readonly List<nint> _created = new List<nint>();
    private readonly WindowMonitor _monitor = new WindowMonitor();
    private int _raised;

    public WindowMonitorTests()
    {
        _monitor.WindowObscured += (_, _) => Interlocked.Increment(ref _raised);
    }

    public void Dispose()
    {
        _monitor.Dispose();
        _created.ForEach(hwnd => DestroyWindow(hwnd));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AttachRaisesWindowObscuredOnceAfterTheDelay(bool framed)
    {
        if (framed)
        {
            CallWindow(100, 100);
        }
        else
        {
            Window("Call", WS_VISIBLE, 100, 100, 800, 600, 0);
        }
        OffTheTestContext(_monitor.AttachToCurrentAppWindow);
        Thread.Sleep(PastTheDelay);

        var covered = Stopwatch.StartNew();
        Window("Another app", WS_VISIBLE, 0, 0, 4000, 3000, 0);

        Assert.True(SpinWait.SpinUntil(() => _raised > 0, 5000));
        Assert.True(covered.ElapsedMilliseconds >= 1000);
        Thread.Sleep(500);
        Assert.Equal(1, _raised);
    }

    [Fact]
    public void StartWatchesTheWindowAtTheScreenCenterLeavingOutTheChildren()
    {
        // The call window holds (1720, 720); its child covers its left sample points, x = 1520.
        var call = CallWindow(1320, 420);
        Window("Child", WS_CHILD | WS_VISIBLE, 100, 100, 250, 400, call);
        OffTheTestContext(() => _monitor.Start(call));
        // A stopped monitor starts again.
        _monitor.Stop();
        OffTheTestContext(() => _monitor.Start(call));
        _monitor.OverrideHandleAtScreenCenter();

        Window("Right half", WS_VISIBLE, 1700, 0, 2000, 3000, 0);
        Assert.False(SpinWait.SpinUntil(() => _raised > 0, PastTheDelay));

        Window("Another app", WS_VISIBLE, 0, 0, 4000, 3000, 0);
        Assert.True(SpinWait.SpinUntil(() => _raised > 0, 5000));
    }

    [Theory]
    [InlineData("Own child")]
    [InlineData("Owned by the frame")]
    [InlineData("Task View")]
    [InlineData("Snipping Tool Overlay")]
    [InlineData("One sample point free")]
    public void ACoverThatDoesNotCountRaisesNothing(string cover)
    {
        // The call window's sample points are (300, 250), (700, 250), (300, 550) and (700, 550).
        var call = CallWindow(100, 100);
        var frame = GetParent(call);
        if (cover == "Own child")
        {
            Window(cover, WS_CHILD | WS_VISIBLE, 0, 0, 800, 600, call);
        }
        OffTheTestContext(_monitor.AttachToCurrentAppWindow);
        Thread.Sleep(PastTheDelay);

        if (cover == "One sample point free")
        {
            Window(cover, WS_VISIBLE, 0, 0, 4000, 400, 0);
            Window(cover, WS_VISIBLE, 0, 400, 500, 3000, 0);
        }
        else if (cover != "Own child")
        {
            Window(cover, WS_POPUP | WS_VISIBLE, 0, 0, 4000, 3000, cover == "Owned by the frame" ? frame : 0);
        }

        Assert.False(SpinWait.SpinUntil(() => _raised > 0, PastTheDelay));
    }

    [Theory]
    [InlineData("Destroyed")]
    [InlineData("Disabled")]
    [InlineData("Stopped")]
    public void NothingIsRaisedOnceTheWatchIsOver(string how)
    {
        var call = CallWindow(100, 100);
        OffTheTestContext(_monitor.AttachToCurrentAppWindow);
        Thread.Sleep(PastTheDelay);

        if (how == "Destroyed")
        {
            DestroyWindow(call);
        }
        else if (how == "Disabled")
        {
            _monitor.Enabled = false;
        }
        else
        {
            _monitor.Stop();
        }
        // Owned by another app's window, so that it would count at any point, even on an empty
        // rectangle.
        var otherApp = Window("Another app", 0, 0, 0, 10, 10, 0);
        Window("Another app's popup", WS_POPUP | WS_VISIBLE, 0, 0, 4000, 3000, otherApp);

        Assert.False(SpinWait.SpinUntil(() => _raised > 0, PastTheDelay));
    }

    // xunit would wait for the async void loop that Start runs to end, so the monitor starts as
    // from a caller without a synchronization context.
    private static void OffTheTestContext(Action start)
    {
        var testContext = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        start();
        SynchronizationContext.SetSynchronizationContext(testContext);
    }

    // A frame and, owned by it, the visible 800 x 600 call window.
    private nint CallWindow(int x, int y)
    {
        var frame = Window("Frame", 0, 0, 0, 1280, 800, 0);
        return Window("Call", WS_POPUP | WS_VISIBLE, x, y, 800, 600, frame);
    }

    private nint Window(string title, uint style, int x, int y, int width, int height, nint parent)
    {
        var hwnd = CreateWindowExW(0, "Static", title, style, x, y, width, height, parent, 0, 0, 0);
        _created.Add(hwnd);
        return hwnd;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowExW(uint exStyle, string className, string windowName, uint style,
        int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(nint hwnd);

    [DllImport("user32.dll")]
    private static extern nint GetParent(nint hwnd);
}
