/*
 * Polls every 100 ms whether other windows cover a call window, and raises WindowObscured once
 * that coverage has lasted a second. Start records the window's children and loops calling
 * CheckWindowObscuredTimerCallback until Stop sets _isClosing. Each check samples WindowFromPoint
 * at cached grid points inside the window, and DelayedStateChanger holds the announcement back
 * until the result has been stable for Delay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Types = WindowsLegacyApi.Internal.Types;
using static WindowsLegacyApi.Internal.User32;

namespace WindowsLegacyApi;

public sealed class WindowMonitor : IDisposable
{
    private int Divisions { get; } = 4;
    private int HitPoints { get; } = 4; 
    private int HitsRequired { get; } = 4;
    private const int Delay = 1000;
    /// <summary>
    /// Child windows of the call window; a sample point showing one of them still counts as the
    /// call window itself.
    /// </summary>
    private List<IntPtr> _voipChildWindows = new List<IntPtr>();
    private readonly bool _displayDebugOutput;
    private IntPtr _whatsappHwnd;
    private Types.RECT _lastKnownWindowDimensions;

    public bool Enabled { get; set; } = true;
    private readonly DelayedStateChanger _delayedStateChanger = new DelayedStateChanger(Delay);

    private readonly List<Point> _hitPointTests = new List<Point>();
    private bool _analyseWindowRequired = true;
    private bool _isClosing = false;
    private int _debugOutputCount;
    private long _debugOutputTotal;

    public async void Start(IntPtr voipHwnd)
    {
        // A second Start is ignored while running; after Stop, _isClosing is true, so Start
        // enumerates again.
        if (!_isClosing && _voipChildWindows.Count > 0)
        {
            return; // already initialized
        }
        _isClosing = false;

        Types.EnumWindowsCallback callback = (IntPtr hwnd, int lParam) =>
            {
                _voipChildWindows.Add(hwnd);
                return true;
            };

        EnumChildWindows(voipHwnd, callback);

        await new ConcurrentQueueDispatcher().ContinueIn();
        // The loop ends only when Stop sets _isClosing; Start is async void, so callers cannot
        // await it.
        while (!_isClosing)
        {
            CheckWindowObscuredTimerCallback();
            await Task.Delay(100);
        }
    }

    public void Stop()
    {
        _voipChildWindows?.Clear();
        _isClosing = true;
    }

    public void OverrideHandleAtScreenCenter()
    {
        var ptr = WindowFromPoint(new Point(1720, 720));
        var title = GetWindowTitleAsString(ptr);
        _whatsappHwnd = ptr;
    }

    public void AttachToCurrentAppWindow()
    {
        AttachTo("ApplicationFrameInputSinkWindow");
    }

    public event EventHandler<object> WindowObscured;
    
    public void Dispose()
    {
        Stop();
    }

    private void AttachTo(string className)
    {
        // Attaches only once; a handle already set, including one from
        // OverrideHandleAtScreenCenter, is kept.
        if (_whatsappHwnd != IntPtr.Zero)
        {
            return;
        }
        _whatsappHwnd = GetActiveWindow();

        if (_whatsappHwnd != IntPtr.Zero)
        {
            Start(_whatsappHwnd);
        }
    }

    private bool IsWindowObscured()
    {
        var stopwatch = Stopwatch.StartNew();

        try
        {
            var taskSwitcherHwnd = IntPtr.Zero;
            if (_whatsappHwnd == IntPtr.Zero)
            {
                return false;
            }
            GetWindowRect(this, _whatsappHwnd, out var windowRect);
            // Rebuilds the sample grid only when forced or when any edge of the window has moved
            // since the last build.
            if (_analyseWindowRequired || 
                _lastKnownWindowDimensions.Bottom != windowRect.Bottom || 
                _lastKnownWindowDimensions.Top != windowRect.Top ||
                _lastKnownWindowDimensions.Left != windowRect.Left ||
                _lastKnownWindowDimensions.Right != windowRect.Right)
            {
                _hitPointTests.Clear();
                var horzSpacing = windowRect.Width / Divisions;
                var vertSpacing = windowRect.Height / Divisions;

                for (var horzIndex = 1; horzIndex < Divisions; horzIndex++)
                {
                    for (var vertIndex = 1; vertIndex < Divisions; vertIndex++)
                    {
                        if (NeedsGridPoint(horzIndex, vertIndex))
                        {
                            _hitPointTests.Add(new Point(windowRect.Left + horzSpacing * horzIndex, windowRect.Top + vertSpacing * vertIndex));
                        }
                    }
                }

                _lastKnownWindowDimensions = windowRect;
                _analyseWindowRequired = false;
            }

            // A point counts as covered when the window under it is neither the call window nor
            // one of its children, and is not the task switcher, a window owned by the call
            // window's parent, or the snipping overlay.
            var hits = _hitPointTests.Count(x =>
            {
                var ptr = WindowFromPoint(x);
                var isHit = false;

                if (!_voipChildWindows.Contains(ptr) && ptr != _whatsappHwnd)
                {
                    isHit = true;
                }

                if (isHit)
                {
                    var caption = GetWindowTitleAsString(ptr);
                    // taskSwitcherHwnd lives only for this check: the first point whose caption
                    // matches records the handle, and later points are matched by handle alone.
                    isHit &= !IsTaskSwitcher(ptr, caption, ref taskSwitcherHwnd);
                    isHit &= !IsNestedPopup(ptr);
                    isHit &= !IsSnippingToolOverlay(caption);
                }

                return isHit;
            });
            if (_isClosing)
            {
                // Returning the announced state during shutdown or after an error means SetState
                // sees no change once a state has been announced, so no event fires and any
                // pending change is dropped.
                return _delayedStateChanger.CurrentState ?? false;
            }
            // With four corner points and HitsRequired of 4, every sample must be covered.
            var isObscured = hits >= HitsRequired;
            stopwatch.Stop();

            if (_displayDebugOutput)
            {
                _debugOutputCount++;
                
                _debugOutputTotal += stopwatch.ElapsedTicks;
            }
            return isObscured;
        }
        catch (Exception)
        {
            stopwatch.Stop();
            return _delayedStateChanger.CurrentState ?? false;
        }
    }

    private bool IsNestedPopup(IntPtr targetPtr)
    {
        var whatsappParentPtr =  GetParent(_whatsappHwnd);
        var targetParentPtr = GetOwner(targetPtr);

        // Compares the call window's parent with the target's owner; a top-level call window has
        // no parent, so then no window counts as its nested popup.
        return whatsappParentPtr != IntPtr.Zero && whatsappParentPtr == targetParentPtr;
    }

    internal static bool IsSnippingToolOverlay(string caption)
    {
        return caption == "Snipping Tool Overlay";
    }

    // special case for overlap points in the corners
    private bool NeedsGridPoint(int horzIndex, int vertIndex)
    {
        // With Divisions and HitPoints both 4, indices run 1 to 3 and any index of 2 is dropped,
        // leaving (1,1), (1,3), (3,1), (3,3); a window at left 100, top 50, sized 800 by 600 gives
        // (300,200), (300,500), (700,200), (700,500).
        if (
            (horzIndex > 0 && vertIndex > 0) && 
            ((horzIndex != 2 || HitPoints != 4 || Divisions != 4) && 
            (vertIndex != 2 || HitPoints != 4 || Divisions != 4)))
            return true;
        return false; 
    }

    private bool IsTaskSwitcher(nint hwnd, string caption, ref nint taskSwitcherHwnd)
    {
        if (taskSwitcherHwnd == IntPtr.Zero)
        {
            var isTaskSwitcher = caption == "Task Switching" || caption == "Task View";

            if (isTaskSwitcher)
            {
                taskSwitcherHwnd = hwnd;
            }
            return isTaskSwitcher;
        }

        return hwnd == taskSwitcherHwnd;
    }

    private void CheckWindowObscuredTimerCallback()
    {
        // While disabled, checks stop only once the announced state is false, so a disabled
        // monitor can still settle back from obscured.
        if (!Enabled && _delayedStateChanger.CurrentState == false)
        {
            return;
        }
        var isObscured = IsWindowObscured();

        // The event fires only on an announced change to obscured; changes back to clear update
        // the state silently.
        if (_delayedStateChanger.SetState(isObscured))
        {
            if (isObscured)
            {
                WindowObscured?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
