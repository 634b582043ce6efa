/*
 * Puts an IMemoryCache in front of another IVendorsService. It caches the all-vendors list, the
 * predefined list and single vendors, each for five minutes; single vendors are stored under
 * "vendor:" plus the id. Reads try the cache first and, on a miss, call the inner service and
 * store what it returns. Writes call the inner service first, then store the changed vendor under
 * its key and drop the all-vendors list, so the next GetAllAsync fetches it again.
 */
using Microsoft.Extensions.Caching.Memory;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

public class VendorCacheService : IVendorsService
{
	private readonly IMemoryCache _memoryCache;
	private readonly IVendorsService _vendorsService;
	/// <summary>
	/// This is passed to Set as an expiration relative to now, so an entry is dropped five minutes
	/// after it was stored, however often it is read.
	/// </summary>
	private static readonly TimeSpan CacheExpiration = TimeSpan.FromMinutes(5);
	private const string VendorCacheKeyPrefix = "vendor:";
	private const string AllVendorsCacheKey = "AllVendors";
	private const string PredefinedVendorsCacheKey = "PredefinedVendors";

	public VendorCacheService(IMemoryCache memoryCache, IVendorsService vendorsService)
	{
		_memoryCache = memoryCache;
		_vendorsService = vendorsService;
	}

	public void ClearCache()
	{
		// Only the two list keys are removed; single-vendor entries stay until they expire or a
		// write removes or replaces them.
		_memoryCache.Remove(AllVendorsCacheKey);
		_memoryCache.Remove(PredefinedVendorsCacheKey);
	}

	public async Task<List<Vendor>> GetPredefinedAsync()
	{
		if (!_memoryCache.TryGetValue(PredefinedVendorsCacheKey, out List<Vendor>? vendors))
		{
			vendors = await _vendorsService.GetPredefinedAsync();
			_memoryCache.Set(PredefinedVendorsCacheKey, vendors, CacheExpiration);
		}

		// The list stored in the cache is returned itself, not a copy, so a caller that changes it
		// also changes what later reads see until the entry expires.
		return vendors!;
	}

	public async Task<List<Vendor>> GetPredefinedAsync(CancellationToken cancellationToken)
	{
		if (!_memoryCache.TryGetValue(PredefinedVendorsCacheKey, out List<Vendor>? vendors))
		{
			vendors = await _vendorsService.GetPredefinedAsync(cancellationToken);
			_memoryCache.Set(PredefinedVendorsCacheKey, vendors, CacheExpiration);
		}

		return vendors!;
	}

	/// <summary>
	/// Quality summaries are passed straight through and never cached.
	/// </summary>
	public Task<List<VendorConfidenceSummary>> GetPredefinedQualityAsync() => _vendorsService.GetPredefinedQualityAsync();

	public Task<List<VendorConfidenceSummary>> GetPredefinedQualityAsync(CancellationToken cancellationToken) => _vendorsService.GetPredefinedQualityAsync(cancellationToken);

	public async Task<Vendor?> GetByIdAsync(string vendorId)
	{
		// Example: id "42" uses key "vendor:42". A null result from the inner service is stored
		// too, and TryGetValue then reports a hit, so the same null comes back until the entry
		// expires.
		if (!_memoryCache.TryGetValue(VendorCacheKeyPrefix + vendorId, out Vendor? vendor))
		{
			vendor = await _vendorsService.GetByIdAsync(vendorId);
			_memoryCache.Set(VendorCacheKeyPrefix + vendorId, vendor, CacheExpiration);
		}

		return vendor;
	}

	public async Task<Vendor?> GetByIdAsync(string vendorId, CancellationToken cancellationToken)
	{
		if (!_memoryCache.TryGetValue(VendorCacheKeyPrefix + vendorId, out Vendor? vendor))
		{
			vendor = await _vendorsService.GetByIdAsync(vendorId, cancellationToken);
			_memoryCache.Set(VendorCacheKeyPrefix + vendorId, vendor, CacheExpiration);
		}

		return vendor;
	}

	public async Task DeleteVendorAsync(string vendorId)
	{
		await _vendorsService.DeleteVendorAsync(vendorId);

		// Removal runs only after the server call returns; if the call throws, the cache is left
		// as it was.
		_memoryCache.Remove(VendorCacheKeyPrefix + vendorId);
		_memoryCache.Remove(AllVendorsCacheKey);
	}

	public async Task DeleteVendorAsync(string vendorId, CancellationToken cancellationToken)
	{
		await _vendorsService.DeleteVendorAsync(vendorId, cancellationToken);

		_memoryCache.Remove(VendorCacheKeyPrefix + vendorId);
		_memoryCache.Remove(AllVendorsCacheKey);
	}

	public async Task<Vendor> CopyPredefinedAsync(string vendorId)
	{
		var result = await _vendorsService.CopyPredefinedAsync(vendorId);
		// The copy is keyed by the id the server returned in result, not by the vendorId it was
		// copied from.
		_memoryCache.Set(VendorCacheKeyPrefix + result.Id, result, CacheExpiration);
		_memoryCache.Remove(AllVendorsCacheKey);

		return result;
	}

	public async Task<Vendor> CopyPredefinedAsync(string vendorId, CancellationToken cancellationToken)
	{
		var result = await _vendorsService.CopyPredefinedAsync(vendorId, cancellationToken);
		_memoryCache.Set(VendorCacheKeyPrefix + result.Id, result, CacheExpiration);
		_memoryCache.Remove(AllVendorsCacheKey);

		return result;
	}

	public async Task<List<Vendor>> GetAllAsync()
	{
		if (!_memoryCache.TryGetValue(AllVendorsCacheKey, out List<Vendor>? vendors))
		{
			vendors = await _vendorsService.GetAllAsync();
			_memoryCache.Set(AllVendorsCacheKey, vendors, CacheExpiration);
		}

		return vendors!;
	}

	public async Task<List<Vendor>> GetAllAsync(CancellationToken cancellationToken)
	{
		if (!_memoryCache.TryGetValue(AllVendorsCacheKey, out List<Vendor>? vendors))
		{
			vendors = await _vendorsService.GetAllAsync(cancellationToken);
			_memoryCache.Set(AllVendorsCacheKey, vendors, CacheExpiration);
		}

		return vendors!;
	}

	public async Task<Vendor> CreateAsync(Vendor vendor)
	{
		var result = await _vendorsService.CreateAsync(vendor);
		_memoryCache.Set(VendorCacheKeyPrefix + result.Id, result, CacheExpiration);
		_memoryCache.Remove(AllVendorsCacheKey);

		return result;
	}

	public async Task<Vendor> CreateAsync(Vendor vendor, CancellationToken cancellationToken)
	{
		var result = await _vendorsService.CreateAsync(vendor, cancellationToken);
		_memoryCache.Set(VendorCacheKeyPrefix + result.Id, result, CacheExpiration);
		_memoryCache.Remove(AllVendorsCacheKey);

		return result;
	}

	public async Task UpdateAsync(Vendor vendor)
	{
		await _vendorsService.UpdateAsync(vendor);
		// The argument is stored as the cached vendor, since the inner update returns nothing to
		// store in its place.
		_memoryCache.Set(VendorCacheKeyPrefix + vendor.Id, vendor, CacheExpiration);
		_memoryCache.Remove(AllVendorsCacheKey);
	}

	public async Task UpdateAsync(Vendor vendor, CancellationToken cancellationToken)
	{
		await _vendorsService.UpdateAsync(vendor, cancellationToken);
		_memoryCache.Set(VendorCacheKeyPrefix + vendor.Id, vendor, CacheExpiration);
		_memoryCache.Remove(AllVendorsCacheKey);
	}

	/// <summary>
	/// Looked up by short name, so never cached.
	/// </summary>
	[Obsolete]
	public Task<Vendor> GetByShortNameAsync(string shortName) => _vendorsService.GetByShortNameAsync(shortName);

	/// <summary>
	/// Same as the overload above, with the token passed on to the inner service.
	/// </summary>
	[Obsolete]
	public Task<Vendor> GetByShortNameAsync(string shortName, CancellationToken cancellationToken) => _vendorsService.GetByShortNameAsync(shortName, cancellationToken);
}
