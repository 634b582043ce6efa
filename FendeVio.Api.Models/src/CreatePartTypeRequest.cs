/*
 * Names a part type for a dataset, with its own hash code.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Api.Models;

public class CreatePartTypeRequest
{
    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    /// <summary>
    /// Accepts 2 to 50 characters; a null Type passes, since StringLength skips null.
    /// </summary>
    [StringLength(50, MinimumLength = 2)]
    public string? Type { get; set; }

    /// <summary>
    /// Combines a fixed seed with the hash of default(ObjectId) and of Type; DatasetId is not used,
    /// so requests differing only by dataset hash alike, and a null Type adds 0.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = -1490309849;
        hashCode = hashCode * -1521134295 + default(ObjectId).GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Type);
        return hashCode;
    }
}
