using System;
using System.Windows.Threading;

namespace FendeVio.Utilities
{
    /// <summary>
    /// Runs an action once, a given time after the last of a burst of calls, on the dispatcher of the
    /// thread that called: each new call restarts the wait and replaces the action.
    /// </summary>
    public class DebounceDispatcher
    {
        private DispatcherTimer timer;

        public void Debounce(int interval, Action<object> action, object param = null,
            DispatcherPriority priority = DispatcherPriority.ApplicationIdle, Dispatcher dispatcher = null)
        {
            timer?.Stop();
            timer = null;

            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority, (s, e) =>
            {
                if (timer == null)
                    return;

                timer?.Stop();
                timer = null;
                action.Invoke(param);
            }, dispatcher);

            timer.Start();
        }
    }
}
