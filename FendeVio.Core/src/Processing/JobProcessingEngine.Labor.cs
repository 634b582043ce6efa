using FendeVio.Models;

namespace FendeVio.Core.Processing;

public partial class JobProcessingEngine
{
    /// <summary>
    /// The labor line items of one elevation: the rules of its job ruleset (matched by RulesetId),
    /// each replaced by the elevation's modification with the same label when there is one, then
    /// the items the elevation added. A rule without a modification comes back Unmodified, with
    /// its minutes (0 where unset). Without a matching ruleset only the elevation's own items are
    /// returned.
    /// </summary>
    public static List<LaborRuleModification> MergeLaborConfigAndModifications(ElevationLaborRules labor, IEnumerable<LaborRuleset> jobRulesets)
    {
        var merged = new List<LaborRuleModification>();
        if (labor == null)
            return merged;

        var modifications = labor.LineItems ?? new List<LaborRuleModification>();
        var ruleset = labor.RulesetId == null ? null : jobRulesets?.FirstOrDefault(r => r.Id == labor.RulesetId);

        if (ruleset?.LineItems != null)
        {
            foreach (var rule in ruleset.LineItems)
            {
                var modification = modifications.FirstOrDefault(m => m.State != LaborLineItemState.Added && m.Label == rule.Label);
                merged.Add(modification != null
                    ? new LaborRuleModification(rule.Label, rule.Category, rule.Application, modification.Minutes, modification.State)
                    : new LaborRuleModification(rule.Label, rule.Category, rule.Application, rule.Minutes ?? 0, LaborLineItemState.Unmodified));
            }
        }

        merged.AddRange(modifications.Where(m => m.State == LaborLineItemState.Added).Select(m => m.DeepCopy()));
        return merged;
    }
}
