using System.Threading;
using System.Threading.Tasks;
using FendeVio.LocalCache.Entities;

namespace FendeVio.LocalCache
{
    /// <summary>Files kept on this computer by key.</summary>
    public interface ILocalBlobCache
    {
        /// <summary>The cached file, or null; a hit counts as a use for eviction.</summary>
        Task<LocalBlob?> GetAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>Stores (or replaces) a file, then evicts past the size limit.</summary>
        Task PutAsync(string key, byte[] data, string? contentType, CancellationToken cancellationToken = default);

        Task RemoveAsync(string key, CancellationToken cancellationToken = default);
    }
}
