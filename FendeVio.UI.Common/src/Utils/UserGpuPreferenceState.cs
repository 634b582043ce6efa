namespace FendeVio.UI.Common.Utils
{
    using Microsoft.Win32;

    using Reg = Microsoft.Win32.Registry;

    /// <summary>
    /// Defines values that indicate a user preference state.
    /// </summary>
    public enum UserGpuPreferenceState
    {
        /// <summary>
        /// The user preference is not present.
        /// </summary>
        Absent,

        /// <summary>
        /// The user system preference for high performance.
        /// </summary>
        HighPerformance,

        /// <summary>
        /// A custom user system preference for high performance.
        /// </summary>
        Custom,

        /// <summary>
        /// Raised when the Windows Registry encounters an exception.
        /// </summary>
        Unavailable,
    }
}
