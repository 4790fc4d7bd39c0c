using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;

namespace WindowsLegacyApi;

/// <summary>
/// Runs queued work in order on a thread of its own. Awaiting ContinueIn() moves the awaiting
/// method onto that thread; being the thread's synchronization context, the dispatcher brings the
/// method's later awaits back there too.
/// </summary>
internal sealed class ConcurrentQueueDispatcher : SynchronizationContext, INotifyCompletion
{
    private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

    public ConcurrentQueueDispatcher()
    {
        // A background thread, so that an idle dispatcher does not keep the process alive.
        new Thread(Run) { IsBackground = true }.Start();
    }

    public bool IsCompleted => false;

    public ConcurrentQueueDispatcher ContinueIn()
    {
        return this;
    }

    public ConcurrentQueueDispatcher GetAwaiter()
    {
        return this;
    }

    public void OnCompleted(Action continuation)
    {
        _queue.Add(continuation);
    }

    public void GetResult()
    {
    }

    public override void Post(SendOrPostCallback callback, object? state)
    {
        _queue.Add(() => callback(state));
    }

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            work();
        }
    }
}
