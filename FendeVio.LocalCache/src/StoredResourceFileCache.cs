using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Data.Services;
using FendeVio.Models;

namespace FendeVio.LocalCache
{
    /// <summary>
    /// Stored resource files (part thumbnails, logos, ...) kept in the local file cache under their
    /// resource name; what is missing is fetched from the API's stored resources in one batch.
    /// </summary>
    public class StoredResourceFileCache : IStoredResourceFileCache
    {
        private readonly ILocalBlobCache _blobs;
        private readonly Func<IApiClient> _apiClient;

        /// <param name="apiClient">The API client of the current sign-in (registered after sign-in, replaced on reconnect).</param>
        public StoredResourceFileCache(ILocalBlobCache blobs, Func<IApiClient> apiClient)
        {
            _blobs = blobs;
            _apiClient = apiClient;
        }

        public async Task<StoredResourceFileCacheEntry?> TryGetAsync(FendeVioResourceName name, CancellationToken cancellationToken)
        {
            var blob = await _blobs.GetAsync(name.ToString(), cancellationToken).ConfigureAwait(false);
            return blob == null ? null : new StoredResourceFileCacheEntry(name, blob.Data, blob.ContentType);
        }

        public async Task FetchBatchAndCacheAsync(IReadOnlyList<string> names, CancellationToken cancellationToken)
        {
            var missing = new List<string>();
            foreach (var key in names.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct())
            {
                if (await _blobs.GetAsync(key, cancellationToken).ConfigureAwait(false) == null)
                {
                    missing.Add(key);
                }
            }

            if (missing.Count == 0)
            {
                return;
            }

            // One bad key does not fail the batch: only found files with data are cached.
            await foreach (var item in _apiClient().StoredResources.DownloadThumbnailsBatchStreamingAsync(missing, cancellationToken).ConfigureAwait(false))
            {
                if (item.Status == 200 && !string.IsNullOrEmpty(item.Data))
                {
                    await _blobs.PutAsync(item.Key, Convert.FromBase64String(item.Data), item.ContentType, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public Task PutAsync(FendeVioResourceName name, byte[] data, string? contentType)
            => _blobs.PutAsync(name.ToString(), data, contentType);

        public Task InvalidateAsync(FendeVioResourceName name)
            => _blobs.RemoveAsync(name.ToString());
    }
}
