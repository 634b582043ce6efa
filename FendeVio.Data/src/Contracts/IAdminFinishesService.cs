using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    using System.Collections.Generic;
    using System.Linq; 
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public  interface IAdminFinishesService
    {

        /// <summary>
        /// Creates a predefined finish in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined finish created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Finish> CreatePredefinedAsync(FendeVio.Models.Finish finish);
        
        /// <summary>
        /// Creates a predefined finish in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined finish created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Finish> CreatePredefinedAsync(FendeVio.Models.Finish finish, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates a predefined finish for the current team.
        /// </summary>
        /// <returns>Predefined finish updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Finish> UpdatePredefinedAsync(FendeVio.Models.Finish doc);
        
        /// <summary>
        /// Updates a predefined finish for the current team.
        /// </summary>
        /// <returns>Predefined finish updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Finish> UpdatePredefinedAsync(FendeVio.Models.Finish doc, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates multiple predefined finishes.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Finish>> CreatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Finish> finishes);
        
        /// <summary>
        /// Creates multiple predefined finishes.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Finish>> CreatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Finish> finishes, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple predefined finishes.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Finish> docs);
        
        /// <summary>
        /// Updates multiple predefined finishes.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Finish> docs, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns all predefined finishes for the given vendor.
        /// </summary>
        /// <returns>List of predefined finishes.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Finish>> GetAllPredefinedByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns all predefined finishes for the given vendor.
        /// </summary>
        /// <returns>List of predefined finishes.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Finish>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Gets a predefined finish in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined finish retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Finish> GetPredefinedAsync(string id);
        
        /// <summary>
        /// Gets a predefined finish in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined finish retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Finish> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a predefined finish from the team vocabulary map.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id);
        
        /// <summary>
        /// Deletes a predefined finish from the team vocabulary map.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

    }

}
