using System.Collections.Concurrent;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

/// <summary>
/// Keeps each vendor's parts per dataset, with the server's latest update marker for the parts
/// collection. A cached list is served (as deep copies) while the marker is unchanged.
/// </summary>
public class DataCacheClient : IDataCacheClient
{
    public const string PARTS_COLLECTION_NAME = "Parts";

    private readonly IApiClient _apiClient;
    private readonly ConcurrentDictionary<string, PartsDataCache> _parts = new ConcurrentDictionary<string, PartsDataCache>();

    public DataCacheClient(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public void Invalidate()
    {
        _parts.Clear();
    }

    public async Task<List<Part>> GetParts(string vendorId, string datasetId)
    {
        var key = datasetId + "/" + vendorId;
        var update = await GetLatestUpdate(vendorId);
        if (_parts.TryGetValue(key, out var cached) && cached.Update?.LastUpdated == update?.LastUpdated)
        {
            return cached.GetCachedCopy();
        }

        var entry = new PartsDataCache(update, await _apiClient.Parts.GetAllByVendorIdAsync(vendorId));
        _parts[key] = entry;
        return entry.GetCachedCopy();
    }

    private async Task<Update> GetLatestUpdate(string vendorId)
    {
        try
        {
            return await _apiClient.LatestUpdates.GetLatestUpdateAsync(PARTS_COLLECTION_NAME, vendorId);
        }
        catch (ApiException ex) when (ex.StatusCode == 204)
        {
            // 204 is used for no data found: no marker yet.
            return null;
        }
    }
}
