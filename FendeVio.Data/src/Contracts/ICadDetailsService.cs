using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public  interface ICadDetailsService
    {

        /// <summary>
        /// Returns headers of all predefined CAD details for the given vendor.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.CadDetailHeader>> GetPredefinedByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns headers of all predefined CAD details for the given vendor.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.CadDetailHeader>> GetPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns headers of all CAD details for the given vendor.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.CadDetailHeader>> GetByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns headers of all CAD details for the given vendor.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.CadDetailHeader>> GetByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Downloads the DFM file for the given CAD detail.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> DownloadFileAsync(string fileId);
        
        /// <summary>
        /// Downloads the DFM file for the given CAD detail.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> DownloadFileAsync(string fileId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns the CALVOBEX catalog short names.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetCalvobexCatalogShortNamesAsync();
        
        /// <summary>
        /// Returns the CALVOBEX catalog short names.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetCalvobexCatalogShortNamesAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Uploads a DFM file.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.CadDetailHeader> CreateAsync(FendeVio.Api.Models.UploadCadDetailRequest req);
        
        /// <summary>
        /// Uploads a DFM file.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.CadDetailHeader> CreateAsync(FendeVio.Api.Models.UploadCadDetailRequest req, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Downloads the DFM file for the given key.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> DownloadFileByKeyAsync(string key);
        
        /// <summary>
        /// Downloads the DFM file for the given key.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> DownloadFileByKeyAsync(string key, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Delete a DFM file
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteAsync(string fendevioResourceName);
        
        /// <summary>
        /// Delete a DFM file
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteAsync(string fendevioResourceName, System.Threading.CancellationToken cancellationToken);

    }

}
