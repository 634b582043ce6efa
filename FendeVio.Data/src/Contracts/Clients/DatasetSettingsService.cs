/*
 * Reads and writes dataset settings through single Get and Put calls under api/DatasetSettings,
 * neither taking an id.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class DatasetSettingsService : ApiServiceBase, IDatasetSettingsService
{
    public DatasetSettingsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<DatasetSettings> GetAsync() => GetAsync(CancellationToken.None);
    public Task<DatasetSettings> GetAsync(CancellationToken cancellationToken) => Get<DatasetSettings>("api/DatasetSettings/Get", cancellationToken);
    public Task<FileResponse> UpdateAsync(DatasetSettings datasetSettings) => UpdateAsync(datasetSettings, CancellationToken.None);
    /// <summary>
    /// The update is typed to return FileResponse rather than DatasetSettings, so callers get that
    /// type back from a settings write.
    /// </summary>
    public Task<FileResponse> UpdateAsync(DatasetSettings datasetSettings, CancellationToken cancellationToken) => Put<FileResponse>("api/DatasetSettings/Update", datasetSettings, cancellationToken);
}
