/*
 * Puts a single-vendor memory cache over the door frame calls of DoorFramesService by hiding them
 * with new methods. The class names IDoorFramesService again, so calls through that interface with
 * these signatures reach these versions.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

/// <summary>
/// Keeps one vendor's door frames after the first GetAllByVendorIdAsync. A change made through
/// this client, or ClearCache, drops the list. Callers get deep copies.
/// </summary>
public class DoorFramesCacheClient : DoorFramesService, IDoorFramesService
{
    private string _cachedVendorId;
    private List<DoorFrame> _cache;

    public DoorFramesCacheClient(string baseUrl, HttpClient client) : base(baseUrl, client)
    {
    }

    public void ClearCache()
    {
        _cachedVendorId = null;
        _cache = null;
    }

    public new async Task<List<DoorFrame>> GetAllByVendorIdAsync(string vendorId)
    {
        // Only one vendor is kept: asking for another vendor replaces the list, so switching back
        // and forth between vendors refetches each time.
        if (_cache == null || _cachedVendorId != vendorId)
        {
            _cache = await base.GetAllByVendorIdAsync(vendorId);
            _cachedVendorId = vendorId;
        }
        return _cache.Select(d => d.DeepCopy()).ToList();
    }

    public new async Task<DoorFrame> CreateAsync(CreateDoorFrameRequest doorFrameRequest)
    {
        // The cache is dropped before the request is sent, so even a failed create leaves the next
        // read to fetch fresh data; update and delete follow the same order.
        ClearCache();
        return await base.CreateAsync(doorFrameRequest);
    }

    public new async Task<DoorFrame> UpdateAsync(DoorFrame doorFrame)
    {
        ClearCache();
        return await base.UpdateAsync(doorFrame);
    }

    public new async Task DeleteByIdAsync(string id, string vendorId)
    {
        ClearCache();
        await base.DeleteByIdAsync(id, vendorId);
    }

    public new async Task DeleteAsync(string id)
    {
        ClearCache();
        await base.DeleteAsync(id);
    }
}
