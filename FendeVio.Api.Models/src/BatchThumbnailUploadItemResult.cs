/*
 * Per-key upload outcome: a status, the stored header when one is set, and an optional detail
 * message.
 */
namespace FendeVio.Api.Models;

public class BatchThumbnailUploadItemResult
{
    public string Key { get; set; } = string.Empty;
    public int Status { get; set; }
    public StoredResourceHeader? Header { get; set; }
    public string? Detail { get; set; }
}
