/*
 * Holds a link from one team and company to a target team and company, stored in MongoDB. The
 * constructor sets the identity and creation fields, which are init-only, while the three
 * revocation fields can be changed later. Properties marked with BsonRepresentation(ObjectId) are
 * strings in C# but are stored as ObjectId, so they must hold valid ObjectId strings.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Teams;

public class TeamLink
{
    public TeamLink(
        string id,
        string teamId,
        string companyId,
        string targetTeamId,
        string targetCompanyId,
        string targetTeamName,
        string targetCompanyName,
        DateTime createdAt,
        string createBy
    )
    {
        this.Id = id;
        this.TeamId = teamId;
        this.CompanyId = companyId;
        this.TargetTeamId = targetTeamId;
        this.TargetCompanyId = targetCompanyId;
        this.TargetTeamName = targetTeamName;
        this.TargetCompanyName = targetCompanyName;
        this.CreatedAt = createdAt;
        // The constructor parameter createBy fills CreatedBy.
        this.CreatedBy = createBy;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string TeamId { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string CompanyId { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string TargetTeamId { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string TargetCompanyId { get; init; }

    public string TargetTeamName { get; init; }

    public string TargetCompanyName { get; init; }

    public DateTime CreatedAt { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string CreatedBy { get; init; }

    /// <summary>
    /// Revoked defaults to false, and RevokedAt and RevokedBy default to null. Each of the three is
    /// set on its own.
    /// </summary>
    public bool Revoked { get; set; }

    public DateTime? RevokedAt { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string RevokedBy { get; set; }
}
