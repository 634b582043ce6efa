using System;
using System.ComponentModel;

namespace FendeVio.Core.Infrastructure
{
    /// <summary>
    /// Service interface for telemetry tracking (page views and performance metrics).
    /// </summary>
    public interface ITelemetry
    {
        /// <summary>
        /// Sets the global user context that will be included in all telemetry events.
        /// Should be called when the user signs in.
        /// </summary>
        /// <param name="user">User identifier (email address)</param>
        void SetContext(string user);

        /// <summary>
        /// Tracks a page view event.
        /// </summary>
        /// <param name="page">Page identifier</param>
        void TrackPageView(string page);

        /// <summary>
        /// Tracks a page load metric.
        /// </summary>
        /// <param name="pageName">Name of the page</param>
        /// <param name="startTime">UTC time when the page load started</param>
        void TrackPageMetric(string pageName, DateTime startTime);

        /// <summary>
        /// Flushes any buffered telemetry data immediately.
        /// Should be called before app shutdown.
        /// </summary>
        void Flush();
    }

    /// <summary>
    /// Tracked page names for telemetry capture.
    /// </summary>
    public enum TrackedPages
    {
        /// <summary>
        /// Each member carries a Description label that is distinct from the member name.
        /// </summary>
        [Description("New Job")]        NewJob,
        [Description("Open Job")]       OpenJob,
        [Description("New Elevation")]  NewElevation,
        [Description("Edit Job Details")] EditJobDetails,
        [Description("Edit Job Parts")] EditJobParts,
        [Description("Edit Job Glass")] EditJobGlass,
        [Description("Edit Job Labor")] EditJobLabor,
        [Description("Final Parts")] FinalParts,
        [Description("Final Glass")] FinalGlass,
        [Description("Proposal")] Proposal,
        [Description("Markup")] Markup,
        [Description("Cut List")] CutList,
        [Description("Print Cut List")] PrintCutList,
        [Description("Stock Parts")] StockParts,
        [Description("Labor")] Labor,
        [Description("Job Alerts")] JobAlerts,
        [Description("Open Vendor Details")] OpenVendorDetails,
        [Description("Finishes")]       Finishes,
        [Description("Parts")]          Parts,
        [Description("Frames")]         Frames,
        [Description("Entrances")] Entrances,
        [Description("Door Frames")]    DoorFrames,
        [Description("Doors")]          Doors,
        [Description("Glass Table")]    GlassTable,
        [Description("Parts Types")]    PartsTypes,
        [Description("Manage Vendors")] ManageVendors,
        [Description("Fractions View")] FractionsView,
        [Description("Labor Configurations")] LaborConfigurations,
        [Description("Drawing Settings")] DrawingSettings,
        [Description("Shop Drawings")] ShopDrawings,
        [Description("Refresh")] Refresh,
        [Description("Request/Vote Features")] RequestVoteFeatures,
        [Description("Support/Bug Report")] SupportBugReport,
    }
}
