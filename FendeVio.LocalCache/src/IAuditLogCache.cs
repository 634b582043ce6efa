using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.LocalCache.Entities;
using FendeVio.Models;

namespace FendeVio.LocalCache
{
    /// <summary>
    /// A dataset's audit log kept on this computer, ordered newest first by (UTC ticks, ordinal id),
    /// with the sync state of its download.
    /// </summary>
    public interface IAuditLogCache
    {
        Task<AuditLogSyncState?> GetSyncStateAsync(string datasetId, CancellationToken cancellationToken = default);

        Task SaveSyncStateAsync(AuditLogSyncState state, CancellationToken cancellationToken = default);

        /// <summary>Adds the records, replacing those already kept with the same id.</summary>
        Task UpsertAsync(string datasetId, IEnumerable<AuditRecordListItem> records, CancellationToken cancellationToken = default);

        Task<int> CountAsync(string datasetId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Keeps only the newest <paramref name="rowLimit"/> rows. Returns the oldest row still kept
        /// when rows were released, or null when nothing was trimmed.
        /// </summary>
        Task<AuditLogCursor?> TrimToNewestAsync(string datasetId, int rowLimit, CancellationToken cancellationToken = default);

        /// <summary>
        /// Up to <paramref name="take"/> rows, newest first: at or after <paramref name="sinceTicks"/>,
        /// strictly older than the (<paramref name="stopTicks"/>, <paramref name="stopId"/>) cursor when
        /// one is given, matching the collection and entity filters when they are set.
        /// </summary>
        Task<IReadOnlyList<AuditRecordListItem>> PageAsync(string datasetId, int take, long? sinceTicks, long? stopTicks, string? stopId, string? collection, string? entityId, CancellationToken cancellationToken = default);

        /// <summary>Drops every kept row and the sync state of the dataset.</summary>
        Task DeleteDatasetAsync(string datasetId, CancellationToken cancellationToken = default);
    }
}
