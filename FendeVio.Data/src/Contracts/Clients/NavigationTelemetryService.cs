/*
 * Posts a NavigationTelemetryBatch as the request body in one call and returns the FileResponse
 * produced by the Post helper; the overload without a token passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class NavigationTelemetryService : ApiServiceBase, INavigationTelemetryService
{
    public NavigationTelemetryService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<FileResponse> RecordBatchAsync(NavigationTelemetryBatch batch) => RecordBatchAsync(batch, CancellationToken.None);
    public Task<FileResponse> RecordBatchAsync(NavigationTelemetryBatch batch, CancellationToken cancellationToken) => Post<FileResponse>("api/NavigationTelemetry/RecordBatch", batch, cancellationToken);
}
