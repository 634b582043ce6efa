using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.LocalCache
{
    /// <summary>A stored resource's bytes as the local cache keeps them.</summary>
    public sealed record StoredResourceFileCacheEntry(FendeVioResourceName Name, byte[] Data, string? ContentType);

    /// <summary>
    /// Local cache of stored resource files (part thumbnails, logos, ...), keyed by resource name.
    /// </summary>
    public interface IStoredResourceFileCache
    {
        /// <summary>The cached entry, or null when the resource is not cached.</summary>
        Task<StoredResourceFileCacheEntry?> TryGetAsync(FendeVioResourceName name, CancellationToken cancellationToken);

        /// <summary>Fetches the named resources that are not cached yet and caches them.</summary>
        Task FetchBatchAndCacheAsync(IReadOnlyList<string> names, CancellationToken cancellationToken);

        /// <summary>Caches bytes just uploaded under their resource name.</summary>
        Task PutAsync(FendeVioResourceName name, byte[] data, string? contentType);

        /// <summary>Drops a resource from the cache.</summary>
        Task InvalidateAsync(FendeVioResourceName name);
    }
}
