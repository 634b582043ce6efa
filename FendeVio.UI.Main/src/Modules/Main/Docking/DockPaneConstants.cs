/*
 * Shared string names for the editor's dock panes, so every lookup uses one spelling; a legacy
 * Change Feed name sits beside Change Log.
 */
namespace FendeVio.Modules.Main.Docking;

public static class DockPaneConstants
{
    public const string DOCK_JOB_EXPLORER = "Job Explorer";

    public const string DOCK_ELEVATION_TOTALS = "Elevation Totals";

    public const string DOCK_LAYER_SETTINGS = "Layer Settings";

    public const string DOCK_REPORTS_EXPLORER = "Reports Explorer";
    public const string DOCK_CHANGE_LOG = "Change Log";

    public const string DOCK_CHANGE_FEED_LEGACY = "Change Feed";
}
