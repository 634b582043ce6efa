/*
 * Describes a stored CAD file: its own id, its vendor and dataset ids, its resource name, type,
 * content hash, uploader, size and timestamps.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Api.Models;

public class CadFileHeader(
    string id,
    string vendorId,
    string datasetId,
    FendeVioResourceName key,
    CadFileType type,
    string hash,
    string uploadedBy,
    int size,
    DateTime createdAt,
    DateTime lastModified)
{
    public string Id { get; set; } = id;
    public string VendorId { get; set; } = vendorId;
    public string DatasetId { get; set; } = datasetId;
    public string Hash { get; set; } = hash;
    public FendeVioResourceName Key { get; set; } = key;
    public DateTime CreatedAt { get; set; } = createdAt;
    public DateTime LastModified { get; set; } = lastModified;
    public string UploadedBy { get; set; } = uploadedBy;
    /// <summary>
    /// Type is nullable even though the constructor takes a non-null value, so only a later
    /// assignment can make it null.
    /// </summary>
    public CadFileType? Type { get; set; } = type;
    public int Size { get; set; } = size;
}
