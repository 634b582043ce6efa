/*
 * Describes a stored resource: id, resource name, content type, byte size, upload time and
 * uploader, all copied from the primary constructor into settable properties. FileSizeBytes is a
 * long, so sizes past the int range fit.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Api.Models;

public class StoredResourceHeader(
    string id,
    FendeVioResourceName wrn,
    string contentType,
    long fileSizeBytes,
    DateTime uploadedAt,
    string uploadedBy)
{
    public string Id { get; set; } = id;
    public FendeVioResourceName Wrn { get; set; } = wrn;
    public string ContentType { get; set; } = contentType;
    public long FileSizeBytes { get; set; } = fileSizeBytes;
    public DateTime UploadedAt { get; set; } = uploadedAt;
    public string UploadedBy { get; set; } = uploadedBy;
}
