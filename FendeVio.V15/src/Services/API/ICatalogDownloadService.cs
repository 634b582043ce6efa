/*
 * Declares an asynchronous contract to download a catalog from a link, reporting two-value
 * progress and honoring cancellation, and to list the available catalogs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVio.Services.API
{
    public interface ICatalogDownloadService
    {
        Task<string> DownloadCatalog(string link, Action<double, double> progress, CancellationToken cancellationToken);
        Task<List<AvailableCatalog>> GetAvailableCatalogs();
    }
}
