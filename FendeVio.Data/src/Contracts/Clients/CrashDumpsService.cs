/*
 * Asks the API for a crash dump upload URL by POSTing the request object and reading back a
 * CrashDumpUploadUrlResponse. The short overload uses CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class CrashDumpsService : ApiServiceBase, ICrashDumpsService
{
    public CrashDumpsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<CrashDumpUploadUrlResponse> GetUploadUrlAsync(CrashDumpUploadUrlRequest request) => GetUploadUrlAsync(request, CancellationToken.None);
    public Task<CrashDumpUploadUrlResponse> GetUploadUrlAsync(CrashDumpUploadUrlRequest request, CancellationToken cancellationToken) => Post<CrashDumpUploadUrlResponse>("api/CrashDumps/GetUploadUrl", request, cancellationToken);
}
