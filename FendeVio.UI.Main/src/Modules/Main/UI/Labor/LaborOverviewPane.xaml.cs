namespace FendeVio.Modules.Main.UI.Labor;

/// <summary>
/// Pending-navigation handoff between the labor rule panes (LaborRules, LaborRulesets) and LaborOverviewPane. Mutated by the sending pane just before
/// its <c>NavigateToParamsCommand</c>, consumed on pane activation, then cleared so the next call starts from a known-default state.
/// </summary>
public static class LaborOverviewNavParams
{
    /// <summary>
    /// Bool param key consumed by LaborOverviewPane.OnNavigatedTo: when true, the grid filters to rows with at least one rule for the active elevation's to-list entity profile (the default behavior of the
    /// pre-merge LaborRulesPane); when false or absent, the grid renders every rule across every rule set. LaborRules sets true; LaborRulesets (admin-style catalog editor) sets false.
    /// </summary>
    public const string FilterByActiveElevation = "filterByActiveElevation";

    /// <summary>
    /// Tab index to select on activation: 0=LaborRules, 1=LaborSettings, 2=LaborBreakdown (see the tab order in LaborOverviewPane.xaml). Absent falls back to the saved LaborOverviewGridActiveTab
    /// default and then LaborRules, so sending-panes that don't care see "the user's last tab".
    /// </summary>
    public const string SelectedTabIndex = "selectedLaborOverviewTabIndex";

    // Tab indices for the TelerikTabControl labelled LaborOverviewTabControl (left-to-right).
    public const int TabLaborRules = 0;
    /// <summary>
    /// These indices must follow the left-to-right tab order in LaborOverviewPane.xaml.
    /// </summary>
    public const int TabLaborSettings = 1;
    /// <summary>
    /// Also used by SelectedTabIndex.
    /// </summary>
    public const int TabLaborBreakdown = 2;
}
