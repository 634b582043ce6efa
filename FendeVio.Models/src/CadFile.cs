using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Conventions;
using System.Drawing;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;

namespace FendeVio.Models;

/// <summary>
/// Holds a CAD file's raw bytes together with its metadata, tied to a vendor and optionally to a
/// dataset. The constructor sets every property from its arguments and derives nothing.
/// </summary>
public class CadFile : IVendorObject
{
    #region member functions

    public CadFile(string id, string vendorId, string datasetId, string key, CadFileType type, byte[] bytes, string hash, string uploadedBy, int size, DateTime createdAt, DateTime lastModified)
    {
        this.Id = id;
        this.VendorId = vendorId;
        this.DatasetId = datasetId;
        this.Key = key;
        this.Type = type;
        this.Bytes = bytes;
        this.Hash = hash;
        this.UploadedBy = uploadedBy;
        this.Size = size;
        this.CreatedAt = createdAt;
        this.LastModified = lastModified;
    }

    #endregion

    #region domain objects

    /// <summary>
    /// Id, VendorId and DatasetId are stored as BSON ObjectIds, so any non-null value must be a
    /// valid ObjectId string.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId { get; set; }

    /// <summary>
    /// When DatasetId is null, it is left out of the stored document.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string DatasetId { get; set; }

    public string Hash { get; set; }

    public string Key { get; set; }

    public byte[] Bytes { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime LastModified { get; set; }

    public string UploadedBy { get; set; }

    /// <summary>
    /// Type is nullable here even though the constructor takes a non-null value, so it can be
    /// cleared after construction.
    /// </summary>
    public CadFileType? Type { get; set; }

    /// <summary>
    /// Size is passed in separately and is not computed from Bytes; it is an int here, while the
    /// header model keeps a long.
    /// </summary>
    public int Size { get; set; }

    #endregion
}
