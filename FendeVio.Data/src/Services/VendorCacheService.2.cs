/*
 * Wraps another IVendorsService with an in-process IMemoryCache so repeated vendor reads within
 * five minutes skip the inner service. Reads check the cache and, on a miss, call the inner
 * service and store its result. Writes call the inner service first and only then adjust the
 * cache, so a failing call leaves the cache untouched. Keys cover one entry per vendor, one list
 * of all vendors and one list of predefined vendors, and each token and tokenless overload pair
 * reads and writes the same keys.
 */
using Microsoft.Extensions.Caching.Memory;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public class VendorCacheService : IVendorsService
    {
        /// <summary>
        /// Entries are object references, so every caller receiving a cached list or vendor gets
        /// the same instance until the entry expires or is removed.
        /// </summary>
        private readonly IMemoryCache _memoryCache;
        private readonly IVendorsService _vendorsService;

        /// <summary>
        /// Passed to Set as a time span, which makes each entry expire five minutes after it was
        /// stored, however often it is read.
        /// </summary>
        private static readonly TimeSpan CacheExpiration = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Per-vendor key is this prefix plus the id, e.g. id "42" becomes "vendor:42".
        /// </summary>
        private const string VendorCacheKeyPrefix = "vendor:";
        private const string AllVendorsCacheKey = "AllVendors";
        private const string PredefinedVendorsCacheKey = "PredefinedVendors";

        public VendorCacheService(IMemoryCache memoryCache, IVendorsService vendorsService)
        {
            _memoryCache = memoryCache;
            _vendorsService = vendorsService;
        }

        /// <summary>
        /// Drops only the two list entries; per-vendor entries stay until they expire or a delete
        /// removes them.
        /// </summary>
        public void ClearCache()
        {
            _memoryCache.Remove(AllVendorsCacheKey);
            _memoryCache.Remove(PredefinedVendorsCacheKey);
        }

        /// <summary>
        /// The predefined list is not invalidated by create, update, delete or copy here; only
        /// ClearCache or expiry refreshes it.
        /// </summary>
        public async Task<List<Vendor>> GetPredefinedAsync()
        {
            if (!_memoryCache.TryGetValue(PredefinedVendorsCacheKey, out List<Vendor>? vendors))
            {
                vendors = await _vendorsService.GetPredefinedAsync();
                _memoryCache.Set(PredefinedVendorsCacheKey, vendors, CacheExpiration);
            }
            
            return vendors;
        }

        public async Task<List<Vendor>> GetPredefinedAsync(CancellationToken cancellationToken)
        {
            if (!_memoryCache.TryGetValue(PredefinedVendorsCacheKey, out List<Vendor>? vendors))
            {
                vendors = await _vendorsService.GetPredefinedAsync(cancellationToken);
                _memoryCache.Set(PredefinedVendorsCacheKey, vendors, CacheExpiration);
            }
            
            return vendors;
        }

        /// <summary>
        /// Confidence summaries bypass the cache and reach the inner service on every call.
        /// </summary>
        public Task<List<VendorConfidenceSummary>> GetPredefinedQualityAsync()
        {
            return _vendorsService.GetPredefinedQualityAsync();
        }

        public Task<List<VendorConfidenceSummary>> GetPredefinedQualityAsync(CancellationToken cancellationToken)
        {
            return _vendorsService.GetPredefinedQualityAsync(cancellationToken);
        }

        /// <summary>
        /// On a miss the fetched vendor is stored under its key and returned; the null-forgiving
        /// return only silences the nullable warning on the out variable.
        /// </summary>
        public async Task<Vendor> GetByIdAsync(string vendorId)
        {
            if (!_memoryCache.TryGetValue($"{VendorCacheKeyPrefix}{vendorId}", out Vendor vendor))
            {
                vendor = await _vendorsService.GetByIdAsync(vendorId);
                _memoryCache.Set($"{VendorCacheKeyPrefix}{vendorId}", vendor, CacheExpiration);
            }
            return vendor!;
        }

        public async Task<Vendor> GetByIdAsync(string vendorId, CancellationToken cancellationToken)
        {
            if (!_memoryCache.TryGetValue($"{VendorCacheKeyPrefix}{vendorId}", out Vendor vendor))
            {
                vendor = await _vendorsService.GetByIdAsync(vendorId, cancellationToken);
                _memoryCache.Set($"{VendorCacheKeyPrefix}{vendorId}", vendor, CacheExpiration);
            }
            return vendor!;
        }

        /// <summary>
        /// The cache is touched only after the inner delete completes, so an exception leaves both
        /// the vendor entry and the all-vendors list in place.
        /// </summary>
        public async Task DeleteVendorAsync(string vendorId)
        {
            await _vendorsService.DeleteVendorAsync(vendorId);
            _memoryCache.Remove($"{VendorCacheKeyPrefix}{vendorId}");
            _memoryCache.Remove(AllVendorsCacheKey);
        }

        public async Task DeleteVendorAsync(string vendorId, CancellationToken cancellationToken)
        {
            await _vendorsService.DeleteVendorAsync(vendorId, cancellationToken);
            _memoryCache.Remove($"{VendorCacheKeyPrefix}{vendorId}");
            _memoryCache.Remove(AllVendorsCacheKey);
        }

        /// <summary>
        /// The copy is cached under its own new id, not the source id, and the all-vendors list is
        /// dropped so the next GetAllAsync refetches and includes it.
        /// </summary>
        public async Task<Vendor> CopyPredefinedAsync(string vendorId)
        {
            var duplicatedVendor = await _vendorsService.CopyPredefinedAsync(vendorId);
            _memoryCache.Set($"{VendorCacheKeyPrefix}{duplicatedVendor.Id}", duplicatedVendor, CacheExpiration);
            _memoryCache.Remove(AllVendorsCacheKey);
            return duplicatedVendor;
        }

        public async Task<Vendor> CopyPredefinedAsync(string vendorId, CancellationToken cancellationToken)
        {
            var duplicatedVendor = await _vendorsService.CopyPredefinedAsync(vendorId, cancellationToken);
            _memoryCache.Set($"{VendorCacheKeyPrefix}{duplicatedVendor.Id}", duplicatedVendor, CacheExpiration);
            _memoryCache.Remove(AllVendorsCacheKey);
            return duplicatedVendor;
        }

        public async Task<List<Vendor>> GetAllAsync()
        {
            if (!_memoryCache.TryGetValue(AllVendorsCacheKey, out List<Vendor> allVendors))
            {
                allVendors = await _vendorsService.GetAllAsync();
                _memoryCache.Set(AllVendorsCacheKey, allVendors, CacheExpiration);
            }
            return allVendors;
        }

        public async Task<List<Vendor>> GetAllAsync(CancellationToken cancellationToken)
        {
            if (!_memoryCache.TryGetValue(AllVendorsCacheKey, out List<Vendor> allVendors))
            {
                allVendors = await _vendorsService.GetAllAsync(cancellationToken);
                _memoryCache.Set(AllVendorsCacheKey, allVendors, CacheExpiration);
            }
            return allVendors;
        }

        /// <summary>
        /// The new vendor's id comes from the server response, which is why the per-vendor entry is
        /// keyed on createdVendor rather than the argument.
        /// </summary>
        public async Task<Vendor> CreateAsync(Vendor vendor)
        {
            var createdVendor = await _vendorsService.CreateAsync(vendor);            
            _memoryCache.Set($"{VendorCacheKeyPrefix}{createdVendor.Id}", createdVendor, CacheExpiration);
            _memoryCache.Remove(AllVendorsCacheKey);
            return createdVendor;
        }

        public async Task<Vendor> CreateAsync(Vendor vendor, CancellationToken cancellationToken)
        {
            var createdVendor = await _vendorsService.CreateAsync(vendor, cancellationToken);            
            _memoryCache.Set($"{VendorCacheKeyPrefix}{createdVendor.Id}", createdVendor, CacheExpiration);
            _memoryCache.Remove(AllVendorsCacheKey);
            return createdVendor;
        }

        /// <summary>
        /// The inner update returns nothing, so the cached entry is the caller's own vendor object,
        /// and later changes the caller makes to it show through in the cache.
        /// </summary>
        public async Task UpdateAsync(Vendor vendor)
        {
            await _vendorsService.UpdateAsync(vendor);
            _memoryCache.Set($"{VendorCacheKeyPrefix}{vendor.Id}", vendor, CacheExpiration);
            _memoryCache.Remove(AllVendorsCacheKey);
        }

        public async Task UpdateAsync(Vendor vendor, CancellationToken cancellationToken)
        {
            await _vendorsService.UpdateAsync(vendor, cancellationToken);
            _memoryCache.Set($"{VendorCacheKeyPrefix}{vendor.Id}", vendor, CacheExpiration);
            _memoryCache.Remove(AllVendorsCacheKey);
        }
    }
}
