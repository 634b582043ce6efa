/*
 * Asks for a crash dump upload URL; S3Key must be present under validation, the size is not
 * checked.
 */
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Api.Models;

public class CrashDumpUploadUrlRequest
{
    [Required]
    public string S3Key { get; set; }
    public long FileSizeBytes { get; set; }
}
