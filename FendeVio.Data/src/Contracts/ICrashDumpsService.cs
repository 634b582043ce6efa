using System.Threading;
using System.Threading.Tasks;
using FendeVio.Api.Models;

namespace FendeVio.Data.Contracts;

public interface ICrashDumpsService
{
    /// <summary>
    /// Asks for a presigned URL the crash dump file is then uploaded to.
    /// </summary>
    Task<CrashDumpUploadUrlResponse> GetUploadUrlAsync(CrashDumpUploadUrlRequest request);

    Task<CrashDumpUploadUrlResponse> GetUploadUrlAsync(CrashDumpUploadUrlRequest request, CancellationToken cancellationToken);
}
