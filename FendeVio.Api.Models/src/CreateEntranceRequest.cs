/*
 * Refers to a door frame and up to two door leaves by id, with a dataset, vendor and description,
 * for creating an entrance; every field is an optional string and none is validated here.
 */
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Models;

namespace FendeVio.Api.Models;

public class CreateEntranceRequest : IVendorObjectCreateRequest
{
    public string? Description { get; set; }
    public string? DoorFrameId { get; set; }
    public string? DatasetId { get; set; }
    public string? DoorLeaf1Id { get; set; }
    public string? DoorLeaf2Id { get; set; }
    public string? VendorId { get; set; }
}
