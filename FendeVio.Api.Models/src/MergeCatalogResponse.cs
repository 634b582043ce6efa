/*
 * Merge message with counts of framing systems and parts merged, both starting at zero.
 */
namespace FendeVio.Api.Models;

public class MergeCatalogResponse
{
    public required string Message { get; set; }
    public int FramingSystemsMerged { get; set; }
    public int PartsMerged { get; set; } = 0;
}
