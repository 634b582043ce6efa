using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// News post rendered from MarkdownBody.
/// </summary>
public class UpdatePost : MongoModel
{
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    public string Title { get; set; } = string.Empty;

    public DateTime PostDate { get; set; }

    public string? Subtitle { get; set; }

    /// <summary>App version this post is relevant to (e.g. "16.1").</summary>
    public string? AppVersion { get; set; }

    /// <summary>
    /// A post exists as a draft until this is set.
    /// </summary>
    public bool IsPublished { get; set; }

    public string MarkdownBody { get; set; } = string.Empty;

    /// <summary>
    /// Title, MarkdownBody and Tags default to empty rather than null.
    /// </summary>
    public List<string> Tags { get; set; } = new();

    public string? Author { get; set; }

    /// <summary>
    /// Null when the post wasn't drawn from feed posts.
    /// </summary>
    public List<string>? SourceFeedPostIds { get; set; }

    public Poll? Poll { get; set; }

    /// <summary>
    /// Semver-style range of app versions this post applies to (e.g. "&lt;= 16.1", "= 17.0", "&gt; 16.1").
    /// </summary>
    public string? VersionRange { get; set; }
}
