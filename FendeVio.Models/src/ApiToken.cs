using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// API token record. The bare token is never stored — only a hash of its
/// secret portion.
/// </summary>
[BsonIgnoreExtraElements]
public class ApiToken
{
    /// <summary>
    /// Prefix on issued tokens so they can be told apart from other bearer tokens.
    /// </summary>
    public const string SecretMarker = "wbp_";

    /// <summary>
    /// Receives only the hash; the raw secret is never stored on this record.
    /// </summary>
    public ApiToken
    (
        string id,
        string datasetId,
        string companyId,
        string teamId,
        string name,
        string prefix,
        string secretHash,
        List<string> scopes,
        string createdByUserId,
        string createdByEmail,
        DateTime createdAt
    )
    {
        Id = id;
        DatasetId = datasetId;
        CompanyId = companyId;
        TeamId = teamId;
        Name = name;
        Prefix = prefix;
        SecretHash = secretHash;
        Scopes = scopes;
        CreatedByUserId = createdByUserId;
        CreatedByEmail = createdByEmail;
        CreatedAt = createdAt;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string CompanyId { get; set; }

    /// <summary>
    /// Nullable unlike the other ids, so a token need not belong to a team.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string? TeamId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Stored in clear beside the hash so a token's record can be found without the secret.
    /// </summary>
    public string Prefix { get; set; }

    public string SecretHash { get; set; }

    public List<string> Scopes { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string CreatedByUserId { get; set; }

    public string CreatedByEmail { get; set; }

    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Null-ignored optional fields are absent from the stored document until set.
    /// </summary>
    [BsonIgnoreIfNull]
    public DateTime? ExpiresAt { get; set; }

    // Soft-revoke marker (absent = never revoked).
    [BsonIgnoreIfNull]
    public DateTime? RevokedAt { get; set; }

    [BsonIgnoreIfNull]
    public string? RevokedByEmail { get; set; }

    [BsonIgnoreIfNull]
    public DateTime? LastUsedAt { get; set; }

    /// <summary>
    /// Computed from RevokedAt and not stored.
    /// </summary>
    [BsonIgnore]
    public bool IsRevoked => RevokedAt.HasValue;

    /// <summary>
    /// A null ExpiresAt never expires.
    /// </summary>
    public bool IsExpiredAt(DateTime utcNow) =>
        ExpiresAt.HasValue && ExpiresAt.Value <= utcNow;

    /// <summary>
    /// Active only when neither revoked nor expired at the given time.
    /// </summary>
    public bool IsActiveAt(DateTime utcNow) =>
        !IsRevoked && !IsExpiredAt(utcNow);
}
