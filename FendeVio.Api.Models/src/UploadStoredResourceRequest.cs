/*
 * Upload payload whose resource name, bytes and content type are required; Metadata is an optional
 * JSON object. Required only rejects a null byte array, so an empty one passes.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;

namespace FendeVio.Api.Models;

public class UploadStoredResourceRequest
{
    [Required]
    public string FendeVioResourceName { get; set; }
    [Required]
    public byte[] FileBytes { get; set; }
    [Required]
    public string ContentType { get; set; }
    public JObject? Metadata { get; set; }
}
