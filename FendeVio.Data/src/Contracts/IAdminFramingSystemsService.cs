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
    public  interface IAdminFramingSystemsService
    {

        /// <summary>
        /// Creates a predefined framingsystem in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined framingsystem created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.FramingSystem> CreatePredefinedAsync(FendeVio.Models.FramingSystem framingSystem);
        
        /// <summary>
        /// Creates a predefined framingsystem in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined framingsystem created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.FramingSystem> CreatePredefinedAsync(FendeVio.Models.FramingSystem framingSystem, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates a predefined framingSystem for the current team.
        /// </summary>
        /// <returns>Predefined framingSystem updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.FramingSystem> UpdatePredefinedAsync(FendeVio.Models.FramingSystem doc);
        
        /// <summary>
        /// Updates a predefined framingSystem for the current team.
        /// </summary>
        /// <returns>Predefined framingSystem updated</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.FramingSystem> UpdatePredefinedAsync(FendeVio.Models.FramingSystem doc, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates multiple predefined framing systems.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> CreatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> framingSystems);
        
        /// <summary>
        /// Creates multiple predefined framing systems.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> CreatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> framingSystems, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple predefined framing systems.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> docs);
        
        /// <summary>
        /// Updates multiple predefined framing systems.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdatePredefinedBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> docs, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates multiple framingSystems.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> CreateBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> framingSystems);
        
        /// <summary>
        /// Creates multiple framingSystems.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> CreateBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> framingSystems, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates multiple framingSystems.
        /// </summary>
        /// <returns>Updated framing systems.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> UpdateBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> framingSystems);
        
        /// <summary>
        /// Updates multiple framingSystems.
        /// </summary>
        /// <returns>Updated framing systems.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> UpdateBulkAsync(System.Collections.Generic.List<FendeVio.Models.FramingSystem> framingSystems, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns all predefined framing systems for the given vendor.
        /// </summary>
        /// <returns>List of predefined framing systems.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns all predefined framing systems for the given vendor.
        /// </summary>
        /// <returns>List of predefined framing systems.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Gets a predefined framing system in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined framing system retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.FramingSystem> GetPredefinedAsync(string id);
        
        /// <summary>
        /// Gets a predefined framing system in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined framing system retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.FramingSystem> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a predefined framing system from the team vocabulary map.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id);
        
        /// <summary>
        /// Deletes a predefined framing system from the team vocabulary map.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeletePredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);
    }


}
