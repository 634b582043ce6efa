/*
 * Stores blobs by key in the local cache database and keeps LastAccessUtcTicks as a strict recency
 * order: every read or write moves the touched blob past the newest value already stored. Writes
 * finish by asking CacheEvictionService to evict if needed, after their own context has been saved
 * and disposed.
 */
using System.Threading;
using System.Threading.Tasks;
using FendeVio.LocalCache.Entities;
using Microsoft.EntityFrameworkCore;

namespace FendeVio.LocalCache
{
    /// <summary>The file cache in the local cache database.</summary>
    public class EfLocalBlobCache : ILocalBlobCache
    {
        private readonly IDbContextFactory<LocalCacheDbContext> _contextFactory;
        private readonly CacheEvictionService _eviction;

        public EfLocalBlobCache(IDbContextFactory<LocalCacheDbContext> contextFactory, CacheEvictionService eviction)
        {
            _contextFactory = contextFactory;
            _eviction = eviction;
        }

        public async Task<LocalBlob?> GetAsync(string key, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            // Read tracked, so the access time change below is saved by SaveChangesAsync.
            var blob = await db.Blobs.FirstOrDefaultAsync(b => b.Key == key, cancellationToken).ConfigureAwait(false);
            if (blob == null)
            {
                return null;
            }

            long newest = await db.Blobs.MaxAsync(b => b.LastAccessUtcTicks, cancellationToken).ConfigureAwait(false);
            // A blob that is already the newest keeps its value, and any other blob moves past the
            // newest. Example: newest 1000 and a clock at 900 give 1001, so the blob still ranks
            // as the most recent.
            blob.LastAccessUtcTicks = blob.LastAccessUtcTicks == newest ? newest : Math.Max(DateTime.UtcNow.Ticks, newest + 1);
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            return blob;
        }

        public async Task PutAsync(string key, byte[] data, string? contentType, CancellationToken cancellationToken = default)
        {
            await using (var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false))
            {
                long now = DateTime.UtcNow.Ticks;
                // The cast to long? makes Max return null on an empty table, and that null becomes
                // 0.
                long newest = await db.Blobs.MaxAsync(b => (long?)b.LastAccessUtcTicks, cancellationToken).ConfigureAwait(false) ?? 0;
                var blob = await db.Blobs.FirstOrDefaultAsync(b => b.Key == key, cancellationToken).ConfigureAwait(false);
                if (blob == null)
                {
                    // CreatedUtcTicks is set only on insert; replacing the data of an existing key
                    // keeps it.
                    blob = new LocalBlob { Key = key, CreatedUtcTicks = now };
                    db.Blobs.Add(blob);
                }

                blob.Data = data;
                blob.ContentType = contentType;
                blob.Size = data.LongLength;
                // Strictly after every other use, so the order holds even when the clock has not moved.
                blob.LastAccessUtcTicks = Math.Max(now, newest + 1);
                await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            }

            // Eviction runs after the using block, once this write is committed and its context
            // disposed.
            await _eviction.EvictIfNeededAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
        {
            await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            await db.Blobs.Where(b => b.Key == key).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
