namespace FendeVio.Modules.Main.UI.Editor;

// The names the editor opens windows, views and regions by. Views register for navigation under
// their class names (MainModule), so each name is the class name.

/// <summary>The program's name, the start of the main window's title.</summary>
internal static class ApplicationMetadata
{
    public const string ApplicationName = "FendeVio";
}

/// <summary>Dialog windows the editor shows through the window manager.</summary>
internal static class Windows
{
    public const string EditJobDetailsView = "EditJobDetailsView";
    public const string PartsWindowView = "PartsWindowView";
    public const string JobsListView = "JobsListView";
    public const string NewJobView = "NewJobView";
    public const string NewElevationView = "NewElevationView";
    public const string BulkElevationImportView = "BulkElevationImportView";
}

/// <summary>The editor's regions.</summary>
internal static class Regions
{
    public const string DocumentsRegion = FendeVio.Core.Constants.RegionNames.DocumentsRegion;
}

/// <summary>Document views the editor opens in its documents region.</summary>
internal static class Views
{
    public const string ErrorListView = "ErrorListView";
}

/// <summary>The settings views.</summary>
internal static class ViewNames
{
    public const string SettingsHubView = "SettingsHubView";
    public const string SettingsDockView = "SettingsDockView";
}

/// <summary>The error names the job lock answers with (ErrorDetails.Name), and the editor's own for a missing job.</summary>
internal static class JobResponse
{
    public const string JOB_IN_USE = "JOB_IN_USE";
    public const string JOB_NOT_FOUND = "JOB_NOT_FOUND";
}
