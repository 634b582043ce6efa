/*
 * Returns where a crash dump may be uploaded, the key, the content type the upload must use and an
 * expiry time.
 */
using System;

namespace FendeVio.Api.Models;

public class CrashDumpUploadUrlResponse
{
    public string UploadUrl { get; set; }
    public string S3Key { get; set; }
    public string RequiredContentType { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
}
