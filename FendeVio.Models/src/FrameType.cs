using System;

using System.ComponentModel.DataAnnotations;
using MongoDB.Bson.Serialization.Attributes;


namespace FendeVio.Models
{
    /// <summary>
    /// Equality and hashing use Id alone, although Type is marked as the key.
    /// </summary>
    public class FrameType : IEquatable<FrameType>
    {
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string Id { get; set; }
        [Key]
        public string Type { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return this.Equals((FrameType)obj);
        }

        // Implementation of the Equals method for the interface
        public bool Equals(FrameType other)
        {

            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // An Id of null is never equal to another instance; two frame types with the same Id are
            // equal whatever their Type.
            return Id != null && Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            // The hash follows the same Id-only rule as Equals, so equal frame types hash alike in
            // sets and dictionaries.
            return Id?.GetHashCode() ?? 0;
        }
    }
}
