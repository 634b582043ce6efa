using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// Lets stored documents with fields this class does not declare load without error.
/// </summary>
[BsonIgnoreExtraElements]
public class PartFinish
{
    public PartFinish(string finishId)
    {
        FinishId = finishId;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string FinishId { get; set; }

    /// <summary>
    /// Stored as a BSON string so the decimal keeps its exact digits. Null means no price for this
    /// finish.
    /// </summary>
    [BsonRepresentation(BsonType.String)]
    public decimal? Price { get; set; }

    /// <summary>
    /// A different part number that should be used when this finish is chosen for this part.
    /// Typically the same base part with 01 added to the end.
    /// If null (which is the default), then the part number for the part should be used.
    /// </summary>
    [BsonIgnoreIfDefault]
    public string PartNumber { get; set; }

    public PartFinish DeepCopy()
    {
        return new(FinishId)
        {
            FinishId = FinishId,
            Price = Price,
            PartNumber = PartNumber
        };
    }
}
