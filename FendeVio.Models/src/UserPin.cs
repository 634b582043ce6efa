using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class UserPin : MongoModel, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// Temporary migration upgrade method to add Category property.
        /// Previously the Pins used the ExData dictionary to store the Category and updated when the 
        /// Category was added as a property.
        /// </summary>
        public void BeginInit()
        {
            
        }

        /// <summary>
        /// Runs after the serializer fills the object, so upgraded values are in memory only until
        /// the pin is saved again.
        /// </summary>
        public void EndInit()
        {
            try
            {
                // Records with no version or version 0 predate the Category property and are
                // upgraded once, then stamped 1 so the upgrade never repeats.
                if (Version == null || Version < 1)
                {
                    // Any pin that stored "collectionName" in ExData is taken to be a Jobs pin;
                    // the stored value itself is not read.
                    if (ExData != null && ExData.TryGetValue("collectionName", out var type))
                    {
                        Category = GridCategory.Jobs;
                        ExData.Remove("collectionName");
                    }
                    Version = 1;
                }
            }
            catch (Exception)
            {

            }
        }
        [BsonRepresentation(BsonType.ObjectId)]
        public string? UserId { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }
        /// <summary>
        /// The pinned item's own id, distinct from the pin's Id.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string? ObjectId { get; set; }

        public GridCategory Category { get; set; }
    }
}
