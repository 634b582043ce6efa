/*
 * Tool settings for joinery fabrication. All are nullable and left out of the stored document when
 * null, and fallback values are given for diameter and depth.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies;

public class JoineryFabDefaults
{
    public const double FallbackToolDiameter   = 0.25;
    public const double FallbackProjectionDepth = 0.5;

    /// <summary>
    /// Each access builds a new instance, so changing one result never affects another caller.
    /// </summary>
    public static JoineryFabDefaults Default => new()
    {
        ToolType        = "DRILL",
        ToolDiameter    = FallbackToolDiameter,
        ProjectionDepth = FallbackProjectionDepth,
    };

    [BsonIgnoreIfNull] public string? ToolType        { get; set; }
    [BsonIgnoreIfNull] public string? ToolNumber      { get; set; }
    [BsonIgnoreIfNull] public double? ToolDiameter    { get; set; }
    [BsonIgnoreIfNull] public double? ProjectionDepth { get; set; }

    /// <summary>
    /// Every field is a string or a nullable double, so this member-wise copy is independent of the
    /// source.
    /// </summary>
    public JoineryFabDefaults Copy() => new()
    {
        ToolType        = ToolType,
        ToolNumber      = ToolNumber,
        ToolDiameter    = ToolDiameter,
        ProjectionDepth = ProjectionDepth,
    };
}
