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
    public  interface IAdminEntrancesService
    {

        /// <summary>
        /// Creates a predefined entrance in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined entrance created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Entrance> CreatePredefinedAsync(FendeVio.Models.Entrance entrance);
        
        /// <summary>
        /// Creates a predefined entrance in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined entrance created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Entrance> CreatePredefinedAsync(FendeVio.Models.Entrance entrance, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates a predefined entrance for the current team.
        /// </summary>
        /// <returns>Predefined entrance updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Entrance> UpdatePredefinedAsync(FendeVio.Models.Entrance doc);
        
        /// <summary>
        /// Updates a predefined entrance for the current team.
        /// </summary>
        /// <returns>Predefined entrance updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Entrance> UpdatePredefinedAsync(FendeVio.Models.Entrance doc, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates multiple predefined entrances.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> CreatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> entrances);
        
        /// <summary>
        /// Creates multiple predefined entrances.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> CreatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> entrances, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple predefined entrances.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> docs);
        
        /// <summary>
        /// Updates multiple predefined entrances.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> docs, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates multiple entrances.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> CreateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> entrances);
        
        /// <summary>
        /// Creates multiple entrances.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> CreateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> entrances, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple entrances.
        /// </summary>
        /// <returns>Updated entrances.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> UpdateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> doorLeaves);

        /// <summary>
        /// Updates multiple entrances.
        /// </summary>
        /// <returns>Updated entrances.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> UpdateBulkAsync(System.Collections.Generic.List<FendeVio.Models.Entrance> doorLeaves, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns all predefined entrances for the given vendor.
        /// </summary>
        /// <returns>List of predefined entrances.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns all predefined entrances for the given vendor.
        /// </summary>
        /// <returns>List of predefined entrances.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Gets a predefined entrance in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined entrance retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Entrance> GetPredefinedAsync(string id);
        
        /// <summary>
        /// Gets a predefined entrance in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined entrance retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Entrance> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a predefined entrance from the team vocabulary map.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id);
        
        /// <summary>
        /// Deletes a predefined entrance from the team vocabulary map.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

    }
    

}
