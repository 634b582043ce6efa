using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// A single named boolean flag stored in the "AdminFlags" collection.
/// </summary>
[BsonIgnoreExtraElements]
public class AdminFlag
{
    /// <summary>
    /// The well-known Id + corresponding API relative path for the job-reports toggle.
    /// Named here so the client and the server can't silently drift apart on the key.
    /// </summary>
    public const string JobReportsId = "JobReports";
    /// <summary>
    /// Must stay "api/admin-flags/" followed by JobReportsId, or client and server address
    /// different flags.
    /// </summary>
    public const string JobReportsPath = "api/admin-flags/JobReports";

    /// <summary>Document _id. Client code should go through the named constants rather than hardcode.</summary>
    [BsonId]
    public string? Id { get; set; }

    /// <summary>
    /// Only an <c>Enabled</c> value of <b>False</b> means disabled. Null and True both mean enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Anything other than Enabled == false (including a null <paramref name="flag"/>) counts
    /// as enabled, consistent with <see cref="Enabled"/>'s Null/True-enabled convention.
    /// </summary>
    public static bool SavingEnabled(AdminFlag? flag) => flag?.Enabled != false;
}

/// <summary>
/// Response shape for an admin flag; maps the lowercase "enabled" key onto <see cref="Enabled"/>.
/// </summary>
public class AdminFlagResponse
{
    /// <summary>
    /// Non-nullable here, unlike <see cref="AdminFlag.Enabled"/>.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("enabled")]
    public bool Enabled { get; set; }
}
