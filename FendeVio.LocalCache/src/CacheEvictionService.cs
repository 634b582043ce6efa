using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace FendeVio.LocalCache
{
    /// <summary>
    /// Keeps the cached files under <see cref="LocalCacheOptions.MaxBlobBytes"/>, dropping the least
    /// recently used first. Runs one pass at a time, so two writers never evict the same rows twice.
    /// </summary>
    public class CacheEvictionService
    {
        private readonly IDbContextFactory<LocalCacheDbContext> _contextFactory;
        private readonly LocalCacheOptions _options;
        private readonly SemaphoreSlim _gate = new(1, 1);

        public CacheEvictionService(IDbContextFactory<LocalCacheDbContext> contextFactory, LocalCacheOptions options)
        {
            _contextFactory = contextFactory;
            _options = options;
        }

        /// <summary>Drops the oldest files until the total fits the limit; returns how many were dropped.</summary>
        public async Task<int> EvictIfNeededAsync(CancellationToken cancellationToken = default)
        {
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
                long total = await db.Blobs.SumAsync(b => b.Size, cancellationToken).ConfigureAwait(false);
                if (total <= _options.MaxBlobBytes)
                {
                    return 0;
                }

                var oldestFirst = await db.Blobs
                    .OrderBy(b => b.LastAccessUtcTicks)
                    .Select(b => new { b.Key, b.Size })
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                var keys = new List<string>();
                foreach (var blob in oldestFirst)
                {
                    if (total <= _options.MaxBlobBytes)
                    {
                        break;
                    }
                    keys.Add(blob.Key);
                    total -= blob.Size;
                }

                return await db.Blobs.Where(b => keys.Contains(b.Key)).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _gate.Release();
            }
        }
    }
}
