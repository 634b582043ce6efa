using System;
using System.Threading;

namespace FendeVio.Modules.Main.UI.Reporting
{
    /// <summary>
    /// Wraps an action so that a burst of calls runs it once, half a second after the last call, on
    /// the thread (synchronization context) that made the wrapper.
    /// </summary>
    public static class Debouncer
    {
        public const int DelayMilliseconds = 500;

        public static Action Debounce(Action action)
        {
            var context = SynchronizationContext.Current;
            Timer? timer = null;
            var gate = new object();
            return () =>
            {
                lock (gate)
                {
                    timer?.Dispose();
                    timer = new Timer(_ =>
                    {
                        if (context != null) context.Post(__ => action(), null);
                        else action();
                    }, null, DelayMilliseconds, Timeout.Infinite);
                }
            };
        }
    }
}
