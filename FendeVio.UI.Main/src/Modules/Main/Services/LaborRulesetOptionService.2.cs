using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Labor;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Builds the labor ruleset options list (job rulesets, then global rulesets
/// fetched from the API).
/// </summary>
public class LaborRulesetOptionService : ILaborRulesetOptionService
{
    private readonly IApiClient _apiClient;

    public LaborRulesetOptionService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>
    /// Last labor configuration id recorded through <see cref="RecordApplied"/>.
    /// </summary>
    public string LastAppliedLaborConfigId { get; private set; }

    /// <summary>
    /// Records the last applied labor configuration id; empty ids are ignored.
    /// </summary>
    public void RecordApplied(string laborConfigId)
    {
        if (!string.IsNullOrEmpty(laborConfigId))
            LastAppliedLaborConfigId = laborConfigId;
    }

    public async Task<List<LaborRulesetOption>> BuildOptionsAsync(Job job)
    {
        // The global list is fetched even when the job has its own rulesets; a failed call
        // propagates to the caller.
        var globalRulesets = await _apiClient.LaborRulesets.GetAllAsync();
        // A null job yields an empty job section, so only global rulesets appear.
        var jobRulesets = job?.LaborRulesets ?? [];

        var options = new List<LaborRulesetOption>();
        // A divider row is added only when its section has entries, so an empty section shows no
        // header.
        if (jobRulesets.Count > 0)
        {
            options.Add(new LaborRulesetOption { DisplayName = "Job Rulesets", IsDivider = true });
            foreach (var lc in jobRulesets.OrderBy(c => c.Name))
                options.Add(new LaborRulesetOption { DisplayName = lc.Name ?? string.Empty, Configuration = lc });
        }

        // Both sections are sorted by name, and a null name becomes an empty display name.
        var catalog = globalRulesets.OrderBy(c => c.Name).ToList();
        if (catalog.Count > 0)
        {
            options.Add(new LaborRulesetOption { DisplayName = "Global Rulesets", IsDivider = true });
            foreach (var lc in catalog)
                options.Add(new LaborRulesetOption { DisplayName = lc.Name ?? string.Empty, Configuration = lc, IsCatalogOption = true });
        }

        return options;
    }
}
