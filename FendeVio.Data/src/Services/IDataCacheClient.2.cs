using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.Api.Models;

namespace FendeVio.Data.Services;

/// <summary>
/// Manage lazy-retrieved caching of the datasets and the data within those zipped-up package files.
/// </summary>
public interface IDataCacheClient
{
    /// <summary>
    /// Drops cached data so later requests retrieve it again.
    /// </summary>
    void Invalidate();
    /// <summary>
    /// Parts are looked up by both vendor and dataset.
    /// </summary>
    Task<List<Part>> GetParts(string vendorId, string datasetId);
}
