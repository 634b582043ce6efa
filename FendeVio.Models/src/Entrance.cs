/*
 * Stores an entrance as ids of its door frame, leaves, dataset and vendor, alongside optional
 * loaded objects for the frame and leaves. DeepCopy round-trips the whole object through
 * Newtonsoft JSON.
 */
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Models.Json;

namespace FendeVio.Models
{
    /// <summary>
    /// Fields in a stored document that have no matching property are ignored when it is read.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class Entrance : MongoModel, IVendorObject
    {
        public Entrance()
        {
        }

        // Mongo ids — serialized as 24-char hex strings in the JSON wire format, ObjectIds in the DB.
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string? Id { get; set; }
        public string? Description { get; set; }
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string? DoorFrameId { get; set; }
        /// <summary>
        /// A null dataset id is left out of the stored document.
        /// </summary>
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId), BsonIgnoreIfDefault]
        public string? DatasetId { get; set; }
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string? DoorLeaf1Id { get; set; }
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string? DoorLeaf2Id { get; set; }

        public DoorFrame? DoorFrame { get; set; }
        public DoorLeaf? DoorLeaf1 { get; set; }
        public DoorLeaf? DoorLeaf2 { get; set; }

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string? VendorId { get; set; }

        /// <summary>
        /// The copy is made by serializing to camelCase JSON and deserializing back. The added
        /// converters handle the polymorphic command, assembly, template, annotation and
        /// resource-name types. Anything the serializer skips is not copied. The method is virtual
        /// so derived types can override it.
        /// </summary>
        public virtual Entrance DeepCopy()
        {
            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
            settings.Converters.Add(new ElevationCommandConverter());
            settings.Converters.Add(new AssemblyPartConverter());
            settings.Converters.Add(new AssemblyBaseConverter());
            settings.Converters.Add(new OperableWindowTemplateConverter());
            settings.Converters.Add(new AnnotationConverter());
            settings.Converters.Add(new FendeVioResourceNameConverter());

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this, settings);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Entrance>(json, settings)!;
        }
    }
}
