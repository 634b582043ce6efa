/*
 * Builds the entries for a labor ruleset picker and remembers which ruleset configuration was last
 * applied. The entries are the job's own rulesets followed by the global rulesets fetched from the
 * API. Each non-empty group is sorted by name and opened by a divider entry. Only the global
 * entries are marked as catalog options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Labor;


namespace FendeVio.Modules.Main.Services
{
    public class LaborRulesetOptionService : ILaborRulesetOptionService
    {
        private readonly IApiClient _apiClient;

        public LaborRulesetOptionService(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        /// <inheritdoc/>
        public string LastAppliedLaborConfigId { get; private set; }


        /// <inheritdoc/>
        public void RecordApplied(string laborConfigId)
        {
            // A null or empty id is ignored, so the previously recorded id stays in place.
            if (!String.IsNullOrEmpty(laborConfigId))
            {
                LastAppliedLaborConfigId = laborConfigId;
            }
        }

        public async Task<List<LaborRulesetOption>> BuildOptionsAsync(Models.Job job)
        {
            // The global list is fetched even when the job is null; an exception from the API
            // propagates to the caller.
            var globalRulesets = await _apiClient.LaborRulesets.GetAllAsync();

            // A null job or a null ruleset list gives no job section at all, not an empty one
            // under its divider.
            var jobRulesets = job?.LaborRulesets ?? new List<Models.LaborRuleset>();
            var options = new List<LaborRulesetOption>();

            if (jobRulesets.Count > 0)
            {
                // A divider carries no Configuration and only labels the group that follows it.
                options.Add(new LaborRulesetOption { DisplayName = "Job Rulesets", IsDivider = true });
                // OrderBy with the default string comparer places rulesets with a null Name first;
                // they then show as blank entries.
                foreach (var config in jobRulesets.OrderBy(c => c.Name))
                    options.Add(new LaborRulesetOption { DisplayName = config.Name ?? string.Empty, Configuration = config });
            }

            // Worked case: job rulesets "B" and "A" plus global "C" give [Job Rulesets divider, A,
            // B, Global Rulesets divider, C].
            var sortedGlobalRulesets = globalRulesets.OrderBy(c => c.Name).ToList();
            if (sortedGlobalRulesets.Count > 0)
            {
                options.Add(new LaborRulesetOption { DisplayName = "Global Rulesets", IsDivider = true });
                foreach (var config in sortedGlobalRulesets)
                {
                    options.Add(new LaborRulesetOption
                    {
                        DisplayName = config.Name ?? string.Empty,
                        Configuration = config,
                        IsCatalogOption = true
                    });
                }
            }

            // The list is empty when neither source has any rulesets.
            return options;
        }
    }
}
