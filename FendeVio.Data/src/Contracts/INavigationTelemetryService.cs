using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface INavigationTelemetryService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> RecordBatchAsync(NavigationTelemetryBatch batch);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> RecordBatchAsync(NavigationTelemetryBatch batch, System.Threading.CancellationToken cancellationToken);

    }
}
