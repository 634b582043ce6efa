using System.Collections.Concurrent;

namespace Estimating.Tests.Core;

/// <summary>A UI thread's queue: work posted to it waits until the test runs it, in order.</summary>
internal sealed class UiThread : SynchronizationContext
{
    public BlockingCollection<Action> Work { get; } = new();

    public override void Post(SendOrPostCallback d, object? state) => Work.Add(() => d(state));

    /// <summary>Runs the posted work on the calling thread until the task completes.</summary>
    public void RunUntil(Task task)
    {
        task.ContinueWith(_ => Work.Add(() => { }), TaskScheduler.Default);
        while (!task.IsCompleted) Work.Take()();
    }
}
