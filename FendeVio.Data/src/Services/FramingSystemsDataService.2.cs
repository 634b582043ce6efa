/*
 * Extends FramingSystemsService with fields for cached predefined framing systems and the vendor
 * they belong to; ClearCache nulls both so any cached list is discarded.
 */
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    internal class FramingSystemsDataService : FramingSystemsService
    {
        protected List<FramingSystem> predefinedSystems;

        protected string VendorIdOfCachedSystems { get; set; }

        public void ClearCache()
        {
            VendorIdOfCachedSystems = null;
            predefinedSystems = null;
        }

        public FramingSystemsDataService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }
    }
}
