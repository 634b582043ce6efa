/*
 * Lists the labor hub tabs numbered from 0, so LaborRulesets is 0 and LaborBreakdown is 5.
 */
namespace FendeVio.Modules.Main.UI.Labor.Hub
{
    public enum LaborHubTab
    {
        LaborRulesets = 0,
        Defaults,
        LaborRules,
        JobSettings,
        JobRulesets,
        LaborBreakdown
    }
}
