namespace FendeVio.UI.Common.Utils
{
    /// <summary>
    /// What UserGpuPreference.Read found for the running executable.
    /// </summary>
    public sealed class UserGpuPreferenceSnapshot
    {
        public UserGpuPreferenceState State { get; init; }

        /// <summary>The executable path the preference is keyed by; null when it could not be found.</summary>
        public string? ExePath { get; init; }

        /// <summary>The stored string, when one was found.</summary>
        public string? RawValue { get; init; }

        /// <summary>
        /// The value put into crash reports and the start-up log: the state, with the raw string
        /// when it is not the high-performance one.
        /// </summary>
        public string CrashReportValue =>
            State == UserGpuPreferenceState.Custom && !string.IsNullOrEmpty(RawValue)
                ? $"{State} ({RawValue.Trim()})"
                : State.ToString();
    }
}
