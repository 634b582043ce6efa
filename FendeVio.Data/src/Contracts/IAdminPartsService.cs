using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection.Metadata;
using System.Threading;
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

    [GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public  interface IAdminPartsService
    {
       /// <summary>
        /// Creates multiple parts.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Part>> CreateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Part> parts);
        
        /// <summary>
        /// Creates multiple parts.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Part>> CreateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Part> parts, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple parts.
        /// </summary>
        /// <returns>Updated parts.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Part>> UpdateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Part> parts);
        
        /// <summary>
        /// Updates multiple parts.
        /// </summary>
        /// <returns>Updated parts.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Part>> UpdateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Part> parts, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns all predefined parts for the given vendor.
        /// </summary>
        /// <returns>List of predefined parts.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Part>> GetAllPredefinedByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns all predefined parts for the given vendor.
        /// </summary>
        /// <returns>List of predefined parts.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Part>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns a predefined part by identifier.
        /// </summary>
        /// <returns>Predefined part by identifier.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Part> GetPredefinedAsync(string id);
        
        /// <summary>
        /// Returns a predefined part by identifier.
        /// </summary>
        /// <returns>Predefined part by identifier.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Part> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a predefined part by identifier.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id);
        
        /// <summary>
        /// Deletes a predefined part by identifier.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates a predefined part for the current team.
        /// </summary>
        /// <returns>Predefined part updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Part> UpdatePredefinedAsync(FendeVio.Models.Part doc);
        
        /// <summary>
        /// Updates a predefined part for the current team.
        /// </summary>
        /// <returns>Predefined part updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Part> UpdatePredefinedAsync(FendeVio.Models.Part doc, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple predefined parts.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Part> docs);
        
        /// <summary>
        /// Updates multiple predefined parts.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Part> docs, System.Threading.CancellationToken cancellationToken);

    }

}
