namespace FendeVio.Data.Services;

/// <summary>
/// Runs an action once no new call has come in for the given number of milliseconds: each call to
/// Debounce replaces the action waiting before it. The action runs on a thread-pool thread.
/// </summary>
public class DebounceDispatcher
{
    private readonly object _lock = new object();
    private Timer _timer;

    public void Debounce(int interval, Action action)
    {
        Debounce(interval, () =>
        {
            action();
            return Task.CompletedTask;
        });
    }

    public void Debounce(int interval, Func<Task> action)
    {
        lock (_lock)
        {
            _timer?.Dispose();
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_lock)
                {
                    // A timer replaced or stopped after it fired does nothing.
                    if (!ReferenceEquals(_timer, timer))
                    {
                        return;
                    }
                    _timer.Dispose();
                    _timer = null;
                }
                Task.Run(action);
            }, null, interval, Timeout.Infinite);
            _timer = timer;
        }
    }

    /// <summary>
    /// Drops the waiting action, if any.
    /// </summary>
    public void Stop()
    {
        lock (_lock)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
