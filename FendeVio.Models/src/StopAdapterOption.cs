/*
 * Describes a named stop-adapter option by four side assembly ids, a continuous type and an
 * adapter type, and gives itself an ObjectId string when no id is passed.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class StopAdapterOption : MongoModel
    {
        public StopAdapterOption(
            string name, string leftId, string rightId, string topId, string bottomId,
            ContinuousType continuousType, StopAdapterType stopAdapterType, string? id = null)
        {
            Name = name;
            LeftAssemblyId = leftId;
            RightAssemblyId = rightId;
            TopAssemblyId = topId;
            BottomAssemblyId = bottomId;
            ContinuousType = continuousType;
            StopAdapterType = stopAdapterType;
            // A null id gets a freshly generated ObjectId string so every constructed option has
            // an id; any other id is kept unchanged.
            if (id == null)
            {
                Id = ObjectId.GenerateNewId().ToString();
                return;
            }
            Id = id;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public string Name { get; set; }

        public string LeftAssemblyId { get; set; }

        public string RightAssemblyId { get; set; }

        public string TopAssemblyId { get; set; }

        public string BottomAssemblyId { get; set; }

        /// <summary>
        /// Both apply-to-all flags start false; the constructor does not set them.
        /// </summary>
        public bool ApplyToAllRegularOpenings { get; set; }

        public bool ApplyToAllOperableWindowOpenings { get; set; }

        public ContinuousType ContinuousType { get; set; }

        public StopAdapterType StopAdapterType { get; set; }
    }
}
