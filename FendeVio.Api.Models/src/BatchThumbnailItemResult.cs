/*
 * Outcome for one key of a batch thumbnail read: status, content type and data.
 */
namespace FendeVio.Api.Models;

public class BatchThumbnailItemResult
{
    public string Key { get; set; } = string.Empty;
    public int Status { get; set; }
    public string? ContentType { get; set; }
    public string? Data { get; set; }
}
