using System.Threading.Tasks;

namespace FendeVio.UI.Common
{
    /// <summary>
    /// Provides framing system save functionality based on
    /// the installed desktop Catalog.
    /// </summary>
    public interface IJobFramingSystemPersistence
    {
        /// <summary>
        /// Returns true if the framing system with the
        /// provided identifier is on the current Job.
        /// </summary>
        bool IsOnActiveJob(string framingSystemId);

        /// <summary>
        /// Returns the identifier of the current Job or
        /// null if there is no current Job.
        /// </summary>
        string GetActiveJobId(string framingSystemId);

        /// <summary>
        /// Save the framing system.  The save location is
        /// based on the installed desktop Catalog.
        /// </summary>
        /// <param name="framingSystem">The framing system.</param>
        /// <returns>Task to await.</returns>
        Task SaveAsync(Models.FramingSystem framingSystem);
    }
}
