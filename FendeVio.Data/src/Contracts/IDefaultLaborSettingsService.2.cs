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
    public  interface IDefaultLaborSettingsService
    {
        /// <summary>
        /// Returns all default labor settings configurations
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.LaborSettings>> GetAllAsync();
        
        /// <summary>
        /// Returns all default labor settings configurations
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.LaborSettings>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Adds a new default labor settings configuration
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.LaborSettings> CreateAsync(FendeVio.Models.LaborSettings config);
        
        /// <summary>
        /// Adds a new default labor settings configuration
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.LaborSettings> CreateAsync(FendeVio.Models.LaborSettings config, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates an existing default labor settings configuration
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.LaborSettings> UpdateAsync(FendeVio.Models.LaborSettings config);
        
        /// <summary>
        /// Updates an existing default labor settings configuration
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.LaborSettings> UpdateAsync(FendeVio.Models.LaborSettings config, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Removes a default labor settings configuration
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task RemoveAsync(string id);
        
        /// <summary>
        /// Removes a default labor settings configuration
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task RemoveAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves locale-based default labor settings
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.LaborSettings> GetByLocaleAsync(string currency, bool? isMetric);
        
        /// <summary>
        /// Retrieves locale-based default labor settings
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.LaborSettings> GetByLocaleAsync(string currency, bool? isMetric, System.Threading.CancellationToken cancellationToken);
    }

}
