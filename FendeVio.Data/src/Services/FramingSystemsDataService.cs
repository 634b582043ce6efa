using System.Collections.Generic;
using System.Net.Http;

using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services {
    /// <summary>
    /// Holds cache fields for framing systems. ClearCache resets both the cached vendor ID and the
    /// predefined list, so they are cleared together.
    /// </summary>
    internal class FramingSystemsDataService : FramingSystemsService {

        // The vendor ID of systems that are currently cached
        protected string VendorIdOfCachedSystems {
            get;
            set;
        }

        // This is used to cache "predefined" standard framing systems.
        protected List<FramingSystem> predefinedSystems;

        public void ClearCache() {
            VendorIdOfCachedSystems = null;
            predefinedSystems = null;
        }

        /// <summary>
        /// Only passes construction through to the base service; nothing is cached at construction.
        /// </summary>
        public FramingSystemsDataService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient) { 
        }
    }
}
