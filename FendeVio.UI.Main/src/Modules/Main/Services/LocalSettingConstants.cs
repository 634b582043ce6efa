namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Known setting names used with <see cref="ILocalUserSettingsService.LoadLocalSetting"/> and
    /// <see cref="ILocalUserSettingsService.SaveLocalSetting"/>.
    /// </summary>
    public static class LocalSettingConstants
    {
        /// <summary>
        /// Path to the last opened job on this PC.
        /// Null if no job has been opened yet.
        /// </summary>
        public static string LastJobSettingName = "lastOpenedJob";

        /// <summary>
        /// Last used team account id.
        /// </summary>
        public static string LastSelectedTeamAccountId = "lastSelectedTeamAccountId";

        /// <summary>
        /// Request that the last opened dataset/job should be restored at startup.
        /// </summary>
        public static string AutoOpenLastDataset = "autoOpenLastDataset";

        /// <summary>
        /// Base file path for report generation, stored locally to speed up startup.
        /// </summary>
        public static string ReportBaseFilePath = "reportBaseFilePath";

        /// <summary>
        /// Whether to save reports as PDF ("true") or print them directly ("false"). Defaults to "true".
        /// </summary>
        public static string ReportSaveAsPdf = "reportSaveAsPdf";

        /// <summary>
        /// Report output mode per report key (see FendeVio.Reports.ReportOutputMode). Absent means fall back to the legacy ReportSaveAsPdf boolean.
        /// </summary>
        public static string ReportOutputMode = "reportOutputMode";

        /// <summary>
        /// Printer name used when a report's output mode is PrintDirectly.
        /// </summary>
        public static string ReportPrinterName = "reportPrinterName";

        /// <summary>
        /// Whether new elevations should default to using the shared top entrance ("true") or
        /// their own per-elevation entrance ("false").
        /// </summary>
        public static string NewElevationUseExistingEntrance = "newElevationUseExistingEntrance";

        /// <summary>
        /// StorageKey of the most recently seen Team Post update, so the notification popup only
        /// appears when a new one is available.
        /// </summary>
        public static string LastSeenUpdatePostId = "lastSeenUpdatePostId";

        /// <summary>
        /// UTC date/time until which the crash-dump upload prompt is suppressed on this device.
        /// </summary>
        public static string CrashDumpPromptSuppressedUntil = "crashDumpPromptSuppressedUntil";

        /// <summary>
        /// Whether the crash-dump upload prompt has been disabled on this device.
        /// </summary>
        public static string CrashDumpPromptDisabled = "crashDumpPromptDisabled";

        /// <summary>
        /// Email address of the user who most recently signed in on this device. Used by the app
        /// update check service to identify which account's update preference to look up.
        /// </summary>
        public static string LastSignedInEmail = "lastSignedInEmail";

        /// <summary>
        /// Per-device opt-out from FendeVio's requested WebView2 hardware-acceleration
        /// configuration. Absent means acceleration is enabled normally. Set by the graphics
        /// probe and Settings recovery path.
        /// </summary>
        public static string DisableHardwareAcceleration = "disableHardwareAcceleration";

        /// <summary>
        /// Where the horizontal tool tab measures a horizontal's height from.
        /// </summary>
        public static string HorizontalPointOfOrigin = "horizontalPointOfOrigin";

        /// <summary>
        /// Whether the panel tool tab takes a panel height as the height or as a distance from the top.
        /// </summary>
        public static string PanelHeightMeasure = "panelHeightMeasure";
    }
}
