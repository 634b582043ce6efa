using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public  interface IDatasetSettingsService
    {
        /// <summary>
        /// Gets the settings for a given dataset.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DatasetSettings> GetAsync();
        
        /// <summary>
        /// Gets the settings for a given dataset.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DatasetSettings> GetAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates settings for a given dataset.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> UpdateAsync(FendeVio.Models.DatasetSettings datasetSettings);
        
        /// <summary>
        /// Updates settings for a given dataset.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> UpdateAsync(FendeVio.Models.DatasetSettings datasetSettings, System.Threading.CancellationToken cancellationToken);
    }

}
