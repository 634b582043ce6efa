/*
 * Describes a stored CAD file without its contents: identity, owning vendor and dataset, file
 * type, name, size and upload details.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Conventions;
using System.Drawing;

namespace FendeVio.Models;

public class CadDetailHeader
{
    #region model members

    /// <summary>
    /// This constructor is the only place FileName, Size and UploadedAt can be set, since they have
    /// getters only; the other properties stay writable afterwards.
    /// </summary>
    public CadDetailHeader(string id, string datasetId, string vendorId, CadFileType type, FendeVioResourceName fileName, long size, DateTime uploadedAt, string uploadedBy)
    {
        this.Id = id;
        this.DatasetId = datasetId;
        this.VendorId = vendorId;
        this.Type = type;
        this.FileName = fileName;
        this.Size = size;
        this.UploadedAt = uploadedAt;
        this.UploadedBy = uploadedBy;
    }

    #endregion

    #region domain objects

    public string Id { get; set; }

    /// <summary>
    /// VendorId and DatasetId are declared nullable, so a header may belong to neither.
    /// </summary>
    public string? VendorId { get; set; }

    public string? DatasetId { get; set; }

    public CadFileType Type { get; set; }

    public FendeVioResourceName FileName { get; }

    public long Size { get; }

    public DateTime UploadedAt { get; }

    public string UploadedBy { get; set; }

    #endregion
}
