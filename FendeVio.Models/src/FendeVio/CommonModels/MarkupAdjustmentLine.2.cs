/*
 * A named markup adjustment amount with a category; stored fields this class lacks are skipped
 * when reading.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;

namespace FendeVio.CommonModels;

[BsonIgnoreExtraElements]
public class MarkupAdjustmentLine
{
    public string Name { get; set; } = "";

    public decimal Amount { get; set; }

    public MarkupAdjustmentCategory Category { get; set; }

    /// <summary>
    /// A memberwise copy: Name is an immutable string and Amount a decimal, so neither is shared in
    /// a way that can change.
    /// </summary>
    public MarkupAdjustmentLine DeepCopy() =>
        (MarkupAdjustmentLine)MemberwiseClone();
}
