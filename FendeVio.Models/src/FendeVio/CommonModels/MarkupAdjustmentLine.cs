using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.CommonModels;

/// <summary>
/// Extra stored fields are ignored so older or newer documents still load.
/// </summary>
[BsonIgnoreExtraElements]
public class MarkupAdjustmentLine
{
    /// <summary>
    /// Describes what the amount represents (e.g., "Fabrication", "Installation", "Glazing", "Miscellaneous").
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Determines which markup bucket this line's amount is attributed to.
    /// </summary>
    public MarkupAdjustmentCategory Category { get; set; }

    /// <summary>
    /// The monetary impact of this adjustment (positive to increase, negative to decrease).
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// Create an independent copy of this adjustment line.
    /// </summary>
    public MarkupAdjustmentLine DeepCopy() => (MarkupAdjustmentLine)MemberwiseClone();
}
