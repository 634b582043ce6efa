/*
 * Records a code tied to a team, with its creation time, for MongoDB storage; Id and TeamId are
 * stored as ObjectId values. All four properties are set once through the constructor.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Teams;

public class TeamLinkCode
{
    public TeamLinkCode(string id, string code, string teamId, DateTime createdAt)
    {
        Id = id;
        Code = code;
        TeamId = teamId;
        CreatedAt = createdAt;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; init; }

    public string Code { get; init; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string TeamId { get; init; }

    public DateTime CreatedAt { get; init; }
}
