namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// Shell navigation parameter keys for the Labor Overview view.
    /// </summary>
    public static class LaborOverviewNavParams
    {
        /// <summary>Bool string — when true, filter overview rows to the active elevation.</summary>
        public const string FilterByActiveElevation = "filterByActiveElevation";

        /// <summary>
        /// Optional whole-number string — selects the Labor Overview tab to display
        /// (0 = Labor Rules, 1 = Labor Settings, 2 = Labor Breakdown).
        /// </summary>
        public const string SelectedTabIndex = "selectedLaborOverviewTabIndex";

        /// <summary>
        /// Valid values for SelectedTabIndex; keep them matching the tab order in the view.
        /// </summary>
        public const int TabLaborRules = 0;
        public const int TabLaborSettings = 1;
        public const int TabLaborBreakdown = 2;
    }
}
