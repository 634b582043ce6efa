/*
 * Names a glass type for a dataset; the name is required, and DatasetId is stored as a BSON
 * ObjectId.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Api.Models;
public class CreateGlassTypeRequest
{
    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }
    [Required]
    public string GlassTypeName { get; set; }
}
