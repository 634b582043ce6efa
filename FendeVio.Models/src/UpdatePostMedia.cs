using System;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// A single media attachment for an <see cref="UpdatePost"/>.
/// Ids are stored as Mongo ObjectIds.
/// </summary>
public class UpdatePostMedia : MongoModel
{
    /// <summary>
    /// Stored as a BSON ObjectId, so a non-empty Id must be a valid 24-hex ObjectId string or
    /// serialization fails.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }

    /// <summary>Owning post.</summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string PostId { get; set; } = string.Empty;

    /// <summary>Original file name, including extension.</summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>MIME type (e.g. image/png).</summary>
    public string ContentType { get; set; } = string.Empty;

    /// <summary>Raw bytes.</summary>
    public byte[] Data { get; set; } = Array.Empty<byte>();
}
