/*
 * Client for CAD detail records and their files. It lists headers per vendor (either predefined or
 * vendor-owned), creates a record from an upload request, downloads file content by file id or by
 * key, and deletes by resource name. Every method is a single inherited Get, Post or Delete call
 * against a route under api/CadDetails. Each tokenless overload passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class CadDetailsService : ApiServiceBase, ICadDetailsService
{
    public CadDetailsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<CadDetailHeader>> GetPredefinedByVendorIdAsync(string vendorId) => GetPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<CadDetailHeader>> GetPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<CadDetailHeader>>("api/CadDetails/GetPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<List<CadDetailHeader>> GetByVendorIdAsync(string vendorId) => GetByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<CadDetailHeader>> GetByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<CadDetailHeader>>("api/CadDetails/GetByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<FileResponse> DownloadFileAsync(string fileId) => DownloadFileAsync(fileId, CancellationToken.None);
    /// <summary>
    /// Downloads go through the same typed Get as the list calls, with FileResponse as the result
    /// type; the file id travels as the fileId query pair.
    /// </summary>
    public Task<FileResponse> DownloadFileAsync(string fileId, CancellationToken cancellationToken) => Get<FileResponse>("api/CadDetails/DownloadFile", cancellationToken, ("fileId", fileId));
    public Task<Dictionary<string, string>> GetCalvobexCatalogShortNamesAsync() => GetCalvobexCatalogShortNamesAsync(CancellationToken.None);
    /// <summary>
    /// Takes no parameters and yields a string-to-string map read from the response.
    /// </summary>
    public Task<Dictionary<string, string>> GetCalvobexCatalogShortNamesAsync(CancellationToken cancellationToken) => Get<Dictionary<string, string>>("api/CadDetails/GetCalvobexCatalogShortNames", cancellationToken);
    public Task<CadDetailHeader> CreateAsync(UploadCadDetailRequest req) => CreateAsync(req, CancellationToken.None);
    public Task<CadDetailHeader> CreateAsync(UploadCadDetailRequest req, CancellationToken cancellationToken) => Post<CadDetailHeader>("api/CadDetails/Create", req, cancellationToken);
    public Task<FileResponse> DownloadFileByKeyAsync(string key) => DownloadFileByKeyAsync(key, CancellationToken.None);
    /// <summary>
    /// Same result type as DownloadFileAsync, but addressed by key instead of file id, through a
    /// separate route.
    /// </summary>
    public Task<FileResponse> DownloadFileByKeyAsync(string key, CancellationToken cancellationToken) => Get<FileResponse>("api/CadDetails/DownloadFileByKey", cancellationToken, ("key", key));
    public Task DeleteAsync(string fendevioResourceName) => DeleteAsync(fendevioResourceName, CancellationToken.None);
    /// <summary>
    /// Deletion is keyed by the fendevioResourceName query pair rather than by an id, with no
    /// request body.
    /// </summary>
    public Task DeleteAsync(string fendevioResourceName, CancellationToken cancellationToken) => Delete("api/CadDetails/Delete", null, cancellationToken, ("fendevioResourceName", fendevioResourceName));
}
