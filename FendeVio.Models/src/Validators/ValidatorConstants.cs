/*
 * Ruleset names shared as compile-time constants; const values are embedded in callers, so changed
 * strings need dependents rebuilt.
 */
namespace FendeVio.Models.Validators;

public static class ValidatorConstants
{
    public const string CreateRuleset = "Create";
    public const string UpdateRuleset = "Update";
    public const string JobRuleset = "Job";
    public const string DatasetObjectRuleset = "DatasetObject";
    public const string AssemblyReceptor = "AssemblyReceptor";
    public const string ShowroomDoorsRuleset = "ShowroomDoors";

    /// <summary>
    /// Unit-system rulesets, separate from the operation rulesets above.
    /// </summary>
    public const string ImperialRuleset = "Imperial";
    public const string MetricRuleset = "Metric";
}
