/*
 * Loads thumbnails through IStoredResourceFileCache with two kinds of sharing. _inFlight holds one
 * load per resource name, and every caller asking for that name awaits it. _pending holds one
 * pending request per owner, and a new request from the same owner cancels the earlier wait.
 * Cancelling only stops waiting; the shared load always runs to its end with
 * CancellationToken.None. Both maps change only under _sync.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.LocalCache
{
    /// <summary>Thumbnail loads through the stored resource file cache, shared per file and cancellable per owner.</summary>
    public class ThumbnailRequestCoordinator : IThumbnailRequestCoordinator
    {
        private readonly IStoredResourceFileCache _files;
        private readonly object _sync = new();
        private readonly Dictionary<string, Task<byte[]?>> _inFlight = new();
        /// <summary>
        /// A ConditionalWeakTable keys on the owner's identity without keeping the owner alive.
        /// </summary>
        private readonly ConditionalWeakTable<object, CancellationTokenSource> _pending = new();

        public ThumbnailRequestCoordinator(IStoredResourceFileCache files)
        {
            _files = files;
        }

        public async Task<byte[]?> RequestAsync(FendeVioResourceName name, object owner, CancellationToken cancellationToken = default)
        {
            CancellationTokenSource ownerCts;
            lock (_sync)
            {
                if (_pending.TryGetValue(owner, out var earlier))
                {
                    earlier.Cancel();
                    _pending.Remove(owner);
                }
                ownerCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                _pending.Add(owner, ownerCts);
            }

            try
            {
                // The download itself is not cancelled with one owner: others may wait on the same file.
                return await Load(name).WaitAsync(ownerCts.Token).ConfigureAwait(false);
            }
            finally
            {
                lock (_sync)
                {
                    // A newer request from the same owner may already have replaced this entry, so
                    // only this request's own source is removed.
                    if (_pending.TryGetValue(owner, out var current) && ReferenceEquals(current, ownerCts))
                    {
                        _pending.Remove(owner);
                    }
                }
                ownerCts.Dispose();
            }
        }

        public void CancelPending(object owner)
        {
            lock (_sync)
            {
                if (_pending.TryGetValue(owner, out var cts))
                {
                    cts.Cancel();
                    _pending.Remove(owner);
                }
            }
        }

        private Task<byte[]?> Load(FendeVioResourceName name)
        {
            var key = name.ToString();
            lock (_sync)
            {
                if (_inFlight.TryGetValue(key, out var running))
                {
                    return running;
                }

                var task = LoadCore(name);
                _inFlight[key] = task;
                // The entry is removed when the load ends in any way, so a failed or empty load is
                // retried by the next request rather than kept.
                _ = task.ContinueWith(_ =>
                {
                    lock (_sync)
                    {
                        _inFlight.Remove(key);
                    }
                }, TaskScheduler.Default);
                return task;
            }
        }

        private async Task<byte[]?> LoadCore(FendeVioResourceName name)
        {
            // Yielding first returns the task to Load before any cache work, so the file cache is
            // never called while _sync is held.
            await Task.Yield();
            var cached = await _files.TryGetAsync(name, CancellationToken.None).ConfigureAwait(false);
            if (cached == null)
            {
                await _files.FetchBatchAndCacheAsync([name.ToString()], CancellationToken.None).ConfigureAwait(false);
                cached = await _files.TryGetAsync(name, CancellationToken.None).ConfigureAwait(false);
            }
            // A missing file and an empty byte array both give null.
            return cached?.Data is { Length: > 0 } data ? data : null;
        }
    }
}
