using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;

namespace FendeVio.Models
{
    /// <summary>
    /// News-feed post stored as its own document.
    /// </summary>
    public class FeedPost : MongoModel
    {
        // Mongo id — serialized as a 24-char hex string in the JSON wire format, ObjectId in the DB.
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string Id { get; set; }
        public DateTime PostDate { get; set; }
        public string HeaderText { get; set; }
        public string Author { get; set; }
        public string BodyText { get; set; }
        /// <summary>
        /// May be null on posts created without tags.
        /// </summary>
        public List<string> Tags { get; set; }
    }
}
