/*
 * Stores audit records per dataset in the local SQLite cache, along with one sync state row per
 * dataset. UpsertAsync writes records keyed by dataset and record id and keeps each record's JSON
 * next to the columns used for ordering and filtering. PageAsync reads them back newest first,
 * with keyset paging by timestamp and id, and TrimToNewestAsync caps the row count and reports
 * where the kept history now begins. Every method opens and disposes its own context from the
 * factory, so calls share no tracked state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.LocalCache.Entities;
using FendeVio.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace FendeVio.LocalCache
{
    /// <summary>The audit log cache in the local cache database.</summary>
    public class AuditLogCache : IAuditLogCache
    {
        private readonly IDbContextFactory<LocalCacheDbContext> _contextFactory;

        public AuditLogCache(IDbContextFactory<LocalCacheDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public async Task<AuditLogSyncState?> GetSyncStateAsync(string datasetId, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            // Read without tracking; the result is null when the dataset has never saved a sync
            // state.
            return await db.AuditLogSyncStates.AsNoTracking().FirstOrDefaultAsync(s => s.DatasetId == datasetId, cancellationToken).ConfigureAwait(false);
        }

        public async Task SaveSyncStateAsync(AuditLogSyncState state, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            // The existence check only decides between Update and Add for the caller's object.
            // Update marks every property as changed, so the stored row is fully replaced.
            bool exists = await db.AuditLogSyncStates.AnyAsync(s => s.DatasetId == state.DatasetId, cancellationToken).ConfigureAwait(false);
            if (exists)
            {
                db.AuditLogSyncStates.Update(state);
            }
            else
            {
                db.AuditLogSyncStates.Add(state);
            }
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task UpsertAsync(string datasetId, IEnumerable<AuditRecordListItem> records, CancellationToken cancellationToken = default)
        {
            // Records are first keyed by Id, so a duplicate id in the input keeps its last
            // occurrence. An empty input returns before any database work.
            var byId = new Dictionary<string, AuditRecordListItem>();
            foreach (var record in records)
            {
                byId[record.Id] = record;
            }
            if (byId.Count == 0)
            {
                return;
            }

            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            var ids = byId.Keys.ToList();
            // Existing rows are loaded tracked, so changing their fields below is enough for
            // SaveChangesAsync to update them.
            var existing = await db.AuditLogEntries
                .Where(e => e.DatasetId == datasetId && ids.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, cancellationToken)
                .ConfigureAwait(false);

            foreach (var (id, record) in byId)
            {
                if (!existing.TryGetValue(id, out var entry))
                {
                    entry = new AuditLogEntry { DatasetId = datasetId, Id = id };
                    db.AuditLogEntries.Add(entry);
                }

                // The timestamp is stored as UTC ticks for ordering. The whole record is also kept
                // as JSON, which is what PageAsync returns.
                entry.TimestampUtcTicks = UtcTicks(record.Timestamp);
                entry.CollectionName = record.CollectionName;
                entry.EntityId = record.EntityId;
                entry.Json = JsonConvert.SerializeObject(record);
            }

            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<int> CountAsync(string datasetId, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            return await db.AuditLogEntries.CountAsync(e => e.DatasetId == datasetId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<AuditLogCursor?> TrimToNewestAsync(string datasetId, int rowLimit, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            var newestFirst = db.AuditLogEntries
                .Where(e => e.DatasetId == datasetId)
                .OrderByDescending(e => e.TimestampUtcTicks)
                .ThenByDescending(e => e.Id);

            // Rows past the first rowLimit in newest-first order are released, and a negative
            // limit counts as 0 and releases all of them. Example: 5 rows and a limit of 3 release
            // the 2 oldest.
            var released = await newestFirst.Skip(Math.Max(rowLimit, 0)).Select(e => e.Id).ToListAsync(cancellationToken).ConfigureAwait(false);
            if (released.Count == 0)
            {
                return null;
            }

            // ExecuteDeleteAsync runs straight against the database, outside the change tracker
            // and SaveChangesAsync.
            await db.AuditLogEntries.Where(e => e.DatasetId == datasetId && released.Contains(e.Id)).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            var oldestKept = await db.AuditLogEntries
                .Where(e => e.DatasetId == datasetId)
                .OrderBy(e => e.TimestampUtcTicks)
                .ThenBy(e => e.Id)
                .Select(e => new { e.TimestampUtcTicks, e.Id })
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            // The cursor names the oldest row left. It is null both when nothing was trimmed and
            // when the limit removed every row.
            return oldestKept == null ? null : new AuditLogCursor(oldestKept.TimestampUtcTicks, oldestKept.Id);
        }

        public async Task<IReadOnlyList<AuditRecordListItem>> PageAsync(string datasetId, int take, long? sinceTicks, long? stopTicks, string? stopId, string? collection, string? entityId, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            // Filters are added only for the arguments given, and sinceTicks is an inclusive lower
            // bound.
            var query = db.AuditLogEntries.AsNoTracking().Where(e => e.DatasetId == datasetId);

            if (sinceTicks is long since)
            {
                query = query.Where(e => e.TimestampUtcTicks >= since);
            }
            if (stopTicks is long stop)
            {
                // Strictly older than the cursor: an older tick, or the same tick and a lower id.
                string id = stopId ?? string.Empty;
                query = query.Where(e => e.TimestampUtcTicks < stop || (e.TimestampUtcTicks == stop && string.Compare(e.Id, id) < 0));
            }
            if (collection != null)
            {
                query = query.Where(e => e.CollectionName == collection);
            }
            if (entityId != null)
            {
                query = query.Where(e => e.EntityId == entityId);
            }

            // This order matches the stop cursor: passing the stored ticks and Id of a page's last
            // row as stopTicks and stopId returns the next, older page with no repeats.
            var json = await query
                .OrderByDescending(e => e.TimestampUtcTicks)
                .ThenByDescending(e => e.Id)
                .Take(take)
                .Select(e => e.Json)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Only the JSON column is read, so the results are the records as UpsertAsync wrote
            // them.
            return json.Select(j => JsonConvert.DeserializeObject<AuditRecordListItem>(j)!).ToList();
        }

        public async Task DeleteDatasetAsync(string datasetId, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            // Entries are deleted first, then the sync state, each as its own delete statement.
            await db.AuditLogEntries.Where(e => e.DatasetId == datasetId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            await db.AuditLogSyncStates.Where(s => s.DatasetId == datasetId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        }

        private static long UtcTicks(DateTime value)
            => (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc)).Ticks;
    }
}
