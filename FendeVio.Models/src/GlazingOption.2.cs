/*
 * Holds the gaskets, adaptors, setting parts, label and fastener layout for one glass thickness,
 * stored in MongoDB.
 */
using MongoDB.Bson.Serialization.Attributes;
namespace FendeVio.Models;

/// <summary>
/// Stored fields this class lacks are ignored on load instead of failing.
/// </summary>
[BsonIgnoreExtraElements]
public class GlazingOption
{
    [BsonIgnoreIfDefault]
    public bool ForSsg { get; set; } = false;

    public double GlassThickness { get; set; }

    public string InteriorGasket { get; set; }

    public string InteriorAdaptor { get; set; }

    public string ExteriorGasket { get; set; }

    public string ExteriorAdaptor { get; set; }

    public string SettingBlock { get; set; }

    public string SettingChair { get; set; }

    public string? Label { get; set; }

    public string Fastener { get; set; }

    /// <summary>
    /// Zero values are left out of BSON and read back as zero.
    /// </summary>
    [BsonIgnoreIfDefault]
    public double FastenerSpacing { get; set; }

    [BsonIgnoreIfDefault]
    public double FastenerDistanceFromEnds { get; set; }

    public GlazingOption() { }
}
