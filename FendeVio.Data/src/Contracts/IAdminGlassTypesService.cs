using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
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
    public  interface IAdminGlassTypesService
    {

        /// <summary>
        /// Gets a predefined glass type in the team vocabulary map by name.
        /// </summary>
        /// <returns>Predefined glass type retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.GlassType> GetByNameAsync(string glassTypeName);
        
        /// <summary>
        /// Gets a predefined glass type in the team vocabulary map by name.
        /// </summary>
        /// <returns>Predefined glass type retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.GlassType> GetByNameAsync(string glassTypeName, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Gets all predefined glass types in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined glass types retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.GlassType>> GetAllAsync();
        
        /// <summary>
        /// Gets all predefined glass types in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined glass types retrieved</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.GlassType>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates a predefined glass type in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined glass type created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.GlassType> CreateAsync(FendeVio.Api.Models.CreateGlassTypeRequest glassType);
        
        /// <summary>
        /// Creates a predefined glass type in the team vocabulary map.
        /// </summary>
        /// <returns>Predefined glass type created</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.GlassType> CreateAsync(FendeVio.Api.Models.CreateGlassTypeRequest glassType, System.Threading.CancellationToken cancellationToken);

    }

}
