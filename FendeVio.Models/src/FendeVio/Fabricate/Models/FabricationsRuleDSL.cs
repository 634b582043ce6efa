/*
 * Defines the common shape of every fabrication rule. BsonKnownTypes registers the five subclasses
 * so the MongoDB driver can restore the right concrete type from a stored discriminator.
 * FabricationType gives each subclass the same name that FabricationBaseConverter switches on when
 * reading JSON. BsonIgnoreIfNull and BsonIgnoreIfDefault leave unset optional fields out of stored
 * documents.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace FendeVio.Fabricate.Models
{
    [BsonKnownTypes(
        typeof(HoleFabRule),
        typeof(CircleFabRule),
        typeof(RectangleFabRule),
        typeof(SlotFabRule),
        typeof(CountersinkFabRule)
    )]
    [BsonIgnoreExtraElements]
    public abstract class FabRuleBase
    {
        /// <summary>
        /// Subclasses pass both values straight through. FabricationBaseConverter passes null for
        /// both and then fills them from the JSON afterwards.
        /// </summary>
        protected FabRuleBase(string partBlockReferenceId, string partNumber)
        {
            PartBlockReferenceId = partBlockReferenceId;
            PartNumber = partNumber;
        }

        // Abstract property to be implemented by derived classes
        public abstract string FabricationType { get; }

        // Common properties
        public string PartBlockReferenceId { get; set; }
        public string PartNumber { get; set; }

        [BsonIgnoreIfNull]
        public string Description { get; set; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double ToolDiameter { get; set; }
        public double Depth { get; set; }

        public string Surface { get; set; } = string.Empty;

        /// <summary>
        /// Stored and serialized under the name "tool" in both BSON and JSON, so stored documents
        /// and payloads must use that key rather than the property name.
        /// </summary>
        [BsonElement("tool")]
        [JsonProperty("tool")]
        public string ToolNumber { get; set; } = string.Empty;

        /// <summary>
        /// Stored as the enum member's name, so renaming a member stops older documents that hold
        /// the old name from reading back.
        /// </summary>
        [BsonRepresentation(BsonType.String)]
        public HowFabricationApplied HowApplied { get; set; }

        /// <summary>
        /// When false, this field is not written, and a missing field reads back as false, so a
        /// round trip gives the same value.
        /// </summary>
        [BsonIgnoreIfDefault]
        public bool IsMetBy { get; set; }

        [BsonIgnoreIfDefault]
        public string? AssemblyKey { get; set; }

        [BsonIgnoreIfDefault]
        public double DloPointDistance { get; set; }

        [BsonIgnoreIfDefault]
        public bool IsAbsolute { get; set; }

        [BsonIgnoreIfDefault]
        public double DistanceFromEnds { get; set; }

        [BsonIgnoreIfDefault]
        public double Spacing { get; set; }

        /// <summary>
        /// Being nullable, an absent limit stays null on read. Fields like Spacing cannot tell a
        /// missing value from 0, because both read back as 0.
        /// </summary>
        [BsonIgnoreIfNull]
        public double? MinDloLength { get; set; }

        [BsonIgnoreIfNull]
        public double? MaxDloLength { get; set; }
    }
}
