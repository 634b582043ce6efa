using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Markup
{
    /// <summary>
    /// Recalculates the markup summary a job holds from its data cache.
    /// </summary>
    public interface IMarkupSnapshotService
    {
        /// <summary>
        /// Rewrites the job's MarkupSummary in place from the cache; returns whether anything changed.
        /// </summary>
        bool ApplySnapshot(Job job, JobDataCache cache);
    }
}
