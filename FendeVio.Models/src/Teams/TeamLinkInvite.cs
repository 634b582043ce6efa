/*
 * Records an invitation from a source team to a target team for MongoDB storage. The constructor
 * fixes the sender, target and time fields as init-only, while the response and cancellation
 * fields are set later. Id, team and user id properties are stored as ObjectId, so they must hold
 * valid ObjectId strings.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Teams;

public class TeamLinkInvite
{
    public TeamLinkInvite(
        string id,
        string sourceCompanyName,
        string sourceTeamName,
        string sourceTeamId,
        string sentBy,
        DateTime sentAt,
        string targetCompanyName,
        string targetTeamName,
        string targetTeamId
    )
    {
        this.Id = id;
        this.SourceCompanyName = sourceCompanyName;
        this.SourceTeamName = sourceTeamName;
        this.SourceTeamId = sourceTeamId;
        this.SentBy = sentBy;
        this.SentAt = sentAt;
        this.TargetCompanyName = targetCompanyName;
        this.TargetTeamName = targetTeamName;
        this.TargetTeamId = targetTeamId;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; init; }

    public string SourceCompanyName { get; init; }

    public string SourceTeamName { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string SourceTeamId { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string SentBy { get; init; }

    public DateTime SentAt { get; init; }

    public string TargetCompanyName { get; init; }

    public string TargetTeamName { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string TargetTeamId { get; init; }

    /// <summary>
    /// Response stays null until it is assigned, so null means no response has been recorded. True
    /// and false are both set values.
    /// </summary>
    public bool? Response { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string RespondedBy { get; set; }

    public DateTime? RespondedAt { get; set; }

    /// <summary>
    /// Canceled defaults to false. CanceledBy and CanceledAt are separate and are not set along
    /// with it.
    /// </summary>
    public bool Canceled { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string CanceledBy { get; set; }

    public DateTime? CanceledAt { get; set; }
}
