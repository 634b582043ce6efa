using FendeVio.Core.Processing;
using FendeVio.CommonModels;
using FendeVio.Reports.Data.Markup;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Markup
{
    /// <summary>
    /// Builds the markup calculation inputs from the current job.
    /// </summary>
    public interface IMarkupInputBuilder
    {
        /// <summary>
        /// Assembles the full <see cref="MarkupInputs"/> graph from the live job objects.
        /// </summary>
        MarkupInputs BuildInputs(Job job, JobDataCache cache, MarkupSummary summary);

        /// <summary>
        /// Writes the computed base costs from <paramref name="summary"/> back into the job.
        /// </summary>
        bool WriteBaseCosts(MarkupSummary summary, MarkupInputs inputs);

        /// <summary>Refreshes computed measurements used by Markup.</summary>
        bool RefreshMeasurements(MarkupSummary summary, JobDataCache cache);
    }
}
