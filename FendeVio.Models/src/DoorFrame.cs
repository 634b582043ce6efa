/*
 * DoorFrame describes one vendor's door frame: its size, hardware options, glass bites, transom
 * stops and caulk gaps, plus its assemblies and accessory lists. ClearAllParts empties the part
 * lists but keeps the structure. DeepCopy copies the frame by serializing it to JSON and reading
 * it back. GetReferencedPartNumbers gathers the distinct part numbers used by the assembly parts
 * and accessory parts.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Json;

namespace FendeVio.Models
{
    public class DoorFrame : MongoModel, IVendorObject, ISystemOfParts
    {
        /// <summary>
        /// Both lists start empty so the loops below work on a newly built frame.
        /// </summary>
        public DoorFrame(string description)
        {
            Description = description;
            Assemblies = new List<DoorFrameAssembly>();
            AccessoryLists = new List<AccessoryList>();
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string? DatasetId { get; set; }

        public DateTime? LastModified { get; set; }

        public string OriginalId { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string VendorId { get; set; }

        /// <summary>
        /// Vendor is neither stored nor written to JSON, so a frame returned by DeepCopy has a null
        /// Vendor and keeps only VendorId.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public Vendor? Vendor { get; set; }

        public string Description { get; set; }

        public Hand Hand { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double DefaultProfile { get; set; }

        public FillerAlongBulkheadSettings FillerAlongBulkheadSetting { get; set; }

        public bool JambsAreClosedBack { get; set; }

        public DoorFrameType FrameType { get; set; }

        public Pivot Pivot { get; set; }

        public PanicType PanicType { get; set; }

        public ClosureType ClosureType { get; set; }

        public Swing Swing { get; set; }

        /// <summary>
        /// This property, and the two below, are left out of the document when they hold their
        /// default value.
        /// </summary>
        [BsonIgnoreIfDefault]
        public ActiveLeaf ActiveLeaf { get; set; }

        [BsonIgnoreIfDefault]
        public bool HasRemovableMullion { get; set; }

        [BsonIgnoreIfDefault]
        public bool IsRemovableMullionHinge { get; set; }

        public string Link { get; set; }

        public string Notes { get; set; }

        public double GlassBiteTop { get; set; }

        public double GlassBiteLeft { get; set; }

        public double GlassBiteRight { get; set; }

        public double GlassBiteBottom { get; set; }

        public string TransomGlassPosition { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? TransomStopIdLeft { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? TransomStopIdTop { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? TransomStopIdRight { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? TransomStopIdBottom { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? SideLiteStopId { get; set; }

        public double? CaulkBetweenSubFrameLeft { get; set; }

        public double? CaulkBetweenSubFrameTop { get; set; }

        public double? CaulkBetweenSubFrameRight { get; set; }

        public List<DoorFrameAssembly> Assemblies { get; set; }

        public List<AccessoryList> AccessoryLists { get; set; }

        public ContinuousType? ContinuousType { get; set; }

        public void ClearAllParts()
        {
            foreach (var assembly in Assemblies)
            {
                // A non-null list is replaced by a new empty list rather than cleared, so other
                // holders of the old list keep its parts. A null list stays null.
                if (assembly.AssemblyParts != null)
                {
                    assembly.AssemblyParts = new List<AssemblyPart>();
                }

                if (assembly.SpliceParts != null)
                {
                    assembly.SpliceParts = new List<AssemblyPart>();
                }
            }


            foreach (var accList in AccessoryLists)
            {
                // Accessory lists are cleared in place, so every reference to them sees them
                // empty, and AccessoryParts must not be null.
                accList.AccessoryParts.Clear();
            }
        }

        public DoorFrame DeepCopy()
        {
            // The same settings are used to write and to read, so the assembly converters take
            // part in both directions.
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new AssemblyPartConverter());
            settings.Converters.Add(new AssemblyBaseConverter());

            // Anything that does not survive the JSON round trip, such as Vendor, is missing from
            // the copy. A null result throws instead of being returned.
            return JsonConvert.DeserializeObject<DoorFrame>(
                JsonConvert.SerializeObject(this, settings),
                settings
            ) ?? throw new Exception("Deep copy produced a null object.");
        }

        public HashSet<string> GetReferencedPartNumbers()
        {
            // The list allows nulls so that missing part numbers can be collected and then removed
            // before the set is built.
            var partNumbers = new List<string?>();

            partNumbers.AddRange(
                Assemblies
                    .SelectMany(a => a.AssemblyParts ?? new List<AssemblyPart>())
                    .Select(ap => ap.PartNumber)
                );

            partNumbers.AddRange(
                AccessoryLists
                    .SelectMany(al => al.AccessoryParts)
                    .Select(ap => ap.PartNumber)
                );

            // The default comparer is case-sensitive, so the input "A1", null, " ", "A1", "a1"
            // gives {"A1", "a1"}.
            partNumbers.RemoveAll(string.IsNullOrWhiteSpace);

            return new HashSet<string>(partNumbers);
        }
    }
}
