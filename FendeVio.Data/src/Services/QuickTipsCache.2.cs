/*
 * Wraps QuickTipsService and keeps the full tip list in memory after the first read. Writes pass
 * straight through and leave the cached list unchanged; only ClearCache makes the next read fetch
 * again.
 */
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public partial class QuickTipsCache : IQuickTipsService
    {
        private readonly QuickTipsService _quickTips;

        private List<QuickTip> _cachedQuickTips;
        public QuickTipsCache(string baseUrl, HttpClient client)
        {
            _quickTips = new QuickTipsService(baseUrl, client);
        }

        public async Task CreateAsync(QuickTip quickTipPost)
        {
            await _quickTips.CreateAsync(quickTipPost);
        }

        public async Task DeleteAsync(QuickTip qt)
        {
            await _quickTips.DeleteAsync(qt);
        }

        public async Task<List<QuickTip>> GetAllAsync()
        {
            if(_cachedQuickTips == null)
            {
                _cachedQuickTips = await _quickTips.GetAllAsync();
            }
            // ToList hands back a new list so callers can add or remove entries without changing
            // the cache; the tip objects themselves are shared.
            return _cachedQuickTips.ToList();
        }

        public void ClearCache()
        {
            _cachedQuickTips = null;
        }

        public async Task<List<QuickTip>> GetAllAsync(CancellationToken cancellationToken)
        {
            if (_cachedQuickTips == null)
            {
                // The token only matters when the cache is empty; a cached list is returned
                // without checking it.
                _cachedQuickTips = await _quickTips.GetAllAsync(cancellationToken);
            }
            return _cachedQuickTips.ToList();
        }

        public async Task UpdateAsync(QuickTip quickTipPost)
        {
            await _quickTips.UpdateAsync(quickTipPost);
        }
    }
}
