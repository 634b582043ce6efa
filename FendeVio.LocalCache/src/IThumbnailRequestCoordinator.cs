using System.Threading;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.LocalCache
{
    /// <summary>
    /// Thumbnail loads for on-screen owners (grid rows, dialogs): one download per file however many
    /// owners ask, and an owner's pending request can be cancelled when it leaves the screen.
    /// </summary>
    public interface IThumbnailRequestCoordinator
    {
        /// <summary>The thumbnail's bytes, or null when the file does not exist. A new request from the
        /// same owner replaces its earlier one.</summary>
        Task<byte[]?> RequestAsync(FendeVioResourceName name, object owner, CancellationToken cancellationToken = default);

        /// <summary>Cancels the owner's pending request (it then ends with OperationCanceledException).</summary>
        void CancelPending(object owner);
    }
}
