using System.Collections.Concurrent;

namespace Talletro.Example;

/// <summary>
/// Runs an action and the async void work it starts, such as a view model's Load, to its end on
/// this thread, as a UI thread would; so each console command finishes before the next.
/// </summary>
public sealed class CommandPump : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback, object?)> _Queue = [];
    private int _Operations;

    public override void Post(SendOrPostCallback d, object? state) => _Queue.Add((d, state));

    public override void OperationStarted() => Interlocked.Increment(ref _Operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _Operations);

    /// <summary>
    /// An exception of the started work comes out of Run.
    /// </summary>
    public void Run(Action action)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        try
        {
            action();
            while (Volatile.Read(ref _Operations) > 0 || _Queue.Count > 0)
            {
                var (callback, state) = _Queue.Take();
                callback(state);
            }
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}
