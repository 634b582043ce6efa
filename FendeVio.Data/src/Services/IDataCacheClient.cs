/*
 * Declares a cache that fetches parts asynchronously by vendor and dataset identifiers and can be
 * invalidated synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public interface IDataCacheClient
    {
        void Invalidate();
        Task<List<Part>> GetParts(string vendorId, string datasetId);
    } // IDataCacheClient
} // namespace FendeVio.Data.Services
