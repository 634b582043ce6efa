using System.Threading;

namespace FendeVio.UI.Common.Utils
{
    /// <summary>
    /// Marks a shutdown the program starts itself (update, restart), so close handlers let the
    /// windows go without asking the user.
    /// </summary>
    public static class ForcedShutdown
    {
        private static int _inProgress;

        public static bool IsInProgress => Volatile.Read(ref _inProgress) == 1;

        public static void Begin()
        {
            Interlocked.Exchange(ref _inProgress, 1);
        }
    }
}
