using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using MongoDB.Bson;
using FendeVio.Models.Json;

namespace FendeVio.Models;

/// <summary>
/// Newtonsoft serialisation goes through the custom converter, so the JsonIgnore attributes below
/// only affect System.Text.Json.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(FendeVioResourceNameConverter))]
[System.Diagnostics.DebuggerDisplay("{OwnerType}:{ResourceType}:{VendorId}:{ResourceName}")]

/// <summary>
/// RN for IxbeFen file Naming 
/// </summary>
public record FendeVioResourceName(
    ResourceOwnerType OwnerType,
    /// <summary>
    /// Constrains:
    /// 1. Must be lowercase
    /// </summary>
    string ResourceType,
    /// <summary>
    /// Constrains:
    /// 1. Must be lowercase
    /// </summary>
    string VendorId,
    string ResourceName)
{
    /// <summary>
    /// Well-known <see cref="FendeVioResourceName.ResourceType"/> values for stored files: the
    /// artefact kind — an assembly profile's original CAD, a framing system's saved interactive
    /// configuration, a part's shape or picture, and so on.
    /// </summary>
    public static class StoredResourceType
    {
        /// <summary>An assembly profile's original sketch, to reopen it for editing in CAD.</summary>
        public const string AssemblyShape = "asm-profile";

        /// <summary>
        /// A framing system's saved interactive configuration.
        /// </summary>
        public const string FramingSystemCamSet = "asm-set";

        /// <summary>A part path's shape.</summary>
        public const string PartShape = "prt-shape";

        /// <summary>A part path's one picture.</summary>
        public const string PartThumbnail = "prt-thumb";

        /// <summary>A part block assembly's part-placement data.</summary>
        public const string PartBlockAssembly = "prt-asm";

        /// <summary>A part block assembly's cut-preview picture.</summary>
        public const string PartBlockAssemblyThumbnail = "prt-asm-thumb";

        /// <summary>A schedule-level job attachment.</summary>
        public const string JobAttachment = "job-file";
    }

    /// <summary>
    /// A vendor-scoped name whose VendorId is not an ObjectId prints in the short form
    /// "vendor/name" and drops OwnerType and ResourceType, so it only round-trips through TryParse
    /// when those were CALVOBEX and "detail".
    /// </summary>
    public override string ToString() =>
        !UsesDeprecatedShortNameReferenceFormat
            ? $"{OwnerType.ToString().ToLowerInvariant()}:{ResourceType}:{VendorId}:{ResourceName}"
            : $"{VendorId}/{ResourceName}";

    /// <summary>
    /// Another name for VendorId; for job-scoped resources it holds the job id.
    /// </summary>
    [JsonIgnore]
    public string ScopeId => VendorId; // Legacy

    /// <summary>
    /// True when this resource is registered against a job rather than against a vendor/shared catalog.
    /// </summary>
    [JsonIgnore]
    public bool IsJobScoped => OwnerType == ResourceOwnerType.Job;

    /// <summary>
    /// The owning IxbeFen job's id. Only valid when <see cref="IsJobScoped"/> is true — for a job
    /// resource, <see cref="VendorId"/> carries the job identifier.
    /// </summary>
    [JsonIgnore]
    public string JobId => IsJobScoped
        ? VendorId
        : throw new InvalidOperationException($"'{this}' is not a job-scoped resource.");

    /// <summary>
    /// Create the WRN for a job-scoped resource. Job resources are registered against the IxbeFen job,
    /// so their <c>VendorId</c> slot carries the job identifier. Lowercased like every other WRN
    /// component. Use this rather than the constructor when constructing a job-scoped name in C#.
    /// </summary>
    public static FendeVioResourceName ForJob(string jobId, string resourceType, string resourceName)
    {
        // Each part is checked for null or whitespace; ArgumentException (or
        // ArgumentNullException) names the failing parameter.
        ArgumentException.ThrowIfNullOrWhiteSpace(jobId);
        ArgumentException.ThrowIfNullOrWhiteSpace(resourceType);
        ArgumentException.ThrowIfNullOrWhiteSpace(resourceName);
        // The job id and the type are lowercased, but resourceName is kept as given, because names
        // may be case-sensitive ids.
        return new FendeVioResourceName(
            ResourceOwnerType.Job,
            resourceType.ToLowerInvariant(),
            jobId.ToLowerInvariant(),
            resourceName);
    }

    /// <summary>
    /// True when this name uses the short-name form <c>{VendorId}/{ResourceName}</c>: a resource that
    /// is not job-scoped and whose <see cref="VendorId"/> is not an ObjectId.
    /// </summary>
    [JsonIgnore]
    public bool UsesDeprecatedShortNameReferenceFormat =>
       !IsJobScoped
        && !ObjectId.TryParse(VendorId, out _);

    /// <summary>
    /// The throwing form of TryParse for input that is known to be well formed.
    /// </summary>
    public static FendeVioResourceName Parse(string wrn)
    {
        if (!TryParse(wrn, out var rn))
        {
            throw new FormatException("Invalid FendeVioResourceName format. " +
                $"\"{wrn}\" is not a valid WRN.");
        }
        return rn;
    }

    public static bool TryParse(string wrn, [NotNullWhen(true)] out FendeVioResourceName? rn)
    {
        // A resource name containing ':' splits into more than four parts and is rejected below.
        var parts = wrn.Split(':');

        // With no ':' at all, only the short form is possible.
        if (parts.Length == 1)
        {
            // Short-name compatibility format: {vendorId}/{resource-name}...
            var shortNameParts = wrn.Split('/');
            // At least one '/' is required; a bare token like "abc" is not a name.
            if (shortNameParts.Length < 2)
            {
                rn = null;
                return false;
            }

            // Later slashes stay in the resource name: "v/a/b" gives vendor "v" and name "a/b".
            // That name is lowercased here, unlike in the four-part form.
            var vendorId = shortNameParts[0];
            rn = new FendeVioResourceName(
            ResourceOwnerType.CALVOBEX, "detail", vendorId.ToLowerInvariant(),
                string.Join("/", shortNameParts.Skip(1)).ToLowerInvariant());
            return true;
        }

        // The long form is exactly owner:type:vendor:name.
        if (parts.Length != 4)
        {
            rn = null;
            return false;
        }

        // The owner is matched by enum name, ignoring case. Enum.TryParse also accepts numeric
        // strings, so "0" parses to an owner.
        if (!Enum.TryParse<ResourceOwnerType>(parts[0], ignoreCase: true, out var owner))
        {
            rn = null;
            return false;
        }

        // Type and vendor are lowercased so that names differing only in case compare equal as
        // records.
        var resourceType = parts[1].ToLowerInvariant();
        var vendor = parts[2].ToLowerInvariant();
        var resourceName = parts[3]; // NOT lower cased, since some resource names are IDs/guids (ex: detail uuid)

        rn = new FendeVioResourceName(owner, resourceType, vendor, resourceName);
        return true;
    }
}
