namespace FendeVio.Modules.Main.UI.Labor.Hub;

/// <summary>
/// The six sections of LaborHubWindow's left mini-nav. Indices feed the extra keyed-by-int
/// TelerikTabItems in LaborHubWindow.xaml that share one LaborContent; never renumber without
/// updating that XAML.
/// </summary>
public enum LaborHubTab
{
	/// <summary>
	/// The numeric value (0 to 5) is each tab's index, so new sections go at the end.
	/// </summary>
	LaborRulesets,
	Defaults,
	LaborRules,
	JobSettings,
	JobRulesets,
	LaborBreakdown
}
