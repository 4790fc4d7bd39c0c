/*
 * Debounces a boolean: SetState reports a change only after the new value has differed from the
 * announced one on every call for at least the delay in milliseconds.
 */
using System.Diagnostics;

namespace WindowsLegacyApi;

internal class DelayedStateChanger
{
	public bool? CurrentState => _lastAnnouncedState;
    public DelayedStateChanger(int delay)
    {
		_delay = delay;
    }

    public bool SetState(bool state)
    {
        // The announced state starts as null, so even the first value waits out the delay; with
        // 1000, SetState(true) returns true only when called again after a full second.
        if (state != _lastAnnouncedState)
        {
            if (_stopwatch?.IsRunning != true)
            {
                _stopwatch = Stopwatch.StartNew();
            }
        }
        else
        {
            if (_stopwatch != null)
            {
                _stopwatch.Stop();
                _stopwatch = null;
            }
        }

        if (state == _lastAnnouncedState)
        {
            return false;
        }

        if (_stopwatch?.ElapsedMilliseconds < _delay)
        {
            return false;
        }

        _stopwatch?.Stop();

        _stopwatch = null;
        _lastAnnouncedState = state;

        return true;
    }

    private Stopwatch? _stopwatch;
    private bool? _lastAnnouncedState;
    private readonly int _delay;
}
