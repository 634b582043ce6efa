using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Builds the ruleset dropdown options and tracks the session-local "last
    /// applied ruleset" identifier.
    /// </summary>
    public interface ILaborRulesetOptionService
    {
        /// <summary>
        /// Loads the current labor rulesets and builds an ordered list of
        /// display options for the job.
        /// </summary>
        Task<List<LaborRulesetOption>> BuildOptionsAsync(Job job);

        /// <summary>
        /// Stores the sheet identifier for the currently-selected workbook
        /// tab.
        /// </summary>
        void RecordApplied(string laborConfigId);

        /// <summary>
        /// Sheet identifier recorded for the currently-selected tab, or
        /// null if no ruleset has been recorded.
        /// </summary>
        string LastAppliedLaborConfigId { get; }
    }
}
