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
    public  interface IDatasetService
    {
        
        /// <summary>
        /// Gets a dataset by id
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.TeamDataset> GetByIdAsync(string datasetId);
        
        /// <summary>
        /// Gets a dataset by id
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.TeamDataset> GetByIdAsync(string datasetId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Search for datasets by team_id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.TeamDataset>> SearchAsync(string teamId);
        
        /// <summary>
        /// Search for datasets by team_id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.TeamDataset>> SearchAsync(string teamId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Initializes a new dataset.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.TeamDataset> InitializeDatasetAsync(string teamId);
        
        /// <summary>
        /// Initializes a new dataset.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.TeamDataset> InitializeDatasetAsync(string teamId, System.Threading.CancellationToken cancellationToken);
    }

}
