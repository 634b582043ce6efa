/*
 * CAD upload payload: file type, resource name as a plain string and raw file bytes, all read-only
 * after construction.
 */
using FendeVio.Models;

namespace FendeVio.Api.Models;

public class UploadCadDetailRequest(CadFileType fileType, string fendeVioResourceName, byte[] fileBytes)
{
    public CadFileType FileType { get; } = fileType;
    public string FendeVioResourceName { get; } = fendeVioResourceName;
    public byte[] FileBytes { get; } = fileBytes;
}
