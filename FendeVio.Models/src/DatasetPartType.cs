/*
 * DatasetPartType links a dataset to a list of type names.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.IdGenerators;

namespace FendeVio.Models
{
    public class DatasetPartType
    {
        /// <summary>
        /// While Id is null, it is left out of the inserted document and a string ObjectId is
        /// generated for it.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonId(IdGenerator = typeof(StringObjectIdGenerator))]
        [BsonIgnoreIfDefault]
        public string? Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string DatasetId { get; set; }

        public List<string> Types { get; set; }

        /// <summary>
        /// Equality compares Id only, so two objects with null Ids are equal whatever their
        /// DatasetId or Types.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DatasetPartType typeObject && this.Id == typeObject.Id;
        }

        public override int GetHashCode()
        {
            // EqualityComparer gives 0 for a null string, so every object with a null Id gets the
            // same hash, which matches Equals.
            return 2108858624 + EqualityComparer<string>.Default.GetHashCode(Id);
        }
    }
}
