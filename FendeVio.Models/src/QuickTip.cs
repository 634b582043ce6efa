using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// This class contains quick tip information for the MSF
/// </summary>
public class QuickTip : MongoModel
{
    /// <summary>
    /// Data store ID for this Quick Tip
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    /// <summary>
    /// Quick Tip Title
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Quick Tip HTML Page Body
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Quick Tip Media
    /// </summary>
    public byte[] Media { get; set; }

    /// <summary>
    /// Tags used to organize the Quick Tip
    /// </summary>
    public List<string> Tags { get; set; }

    /// <summary>
    /// A URL link to a QuickTip on the web if needed (this will be provided and maintained by the Ixbefen web team)
    /// </summary>
    public string MediaLink { get; set; }
}
