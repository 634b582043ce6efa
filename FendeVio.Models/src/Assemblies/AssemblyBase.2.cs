/*
 * Defines the abstract stored shape of an assembly and a subclass that adds a profile, along with
 * static helpers that sort AssemblyType values into door-leaf, door-frame, horizontal-mullion and
 * vertical-mullion groups. The constructor gives each new instance a fresh ObjectId string. It
 * also starts the three part lists, the splice configuration and the joinery options as empty
 * objects, so they are not null until something assigns null. FabRules is left null. The
 * DetailFilePath setter filters which resource names it keeps, and CadFile is kept out of both
 * BSON and JSON. Concrete subclasses supply DeepCopy.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.Xml.Serialization;
using FendeVio.Fabricate.Models;

namespace FendeVio.Models.Assemblies
{
    /// <summary>
    /// Stored documents may carry fields this class does not map; with this attribute the driver
    /// skips them instead of throwing during deserialization.
    /// </summary>
    [BsonIgnoreExtraElements]
    public abstract class AssemblyBase : MongoModel
    {
        /// <summary>
        /// Backing field for DetailFilePath, assigned only through that property's filtering
        /// setter.
        /// </summary>
        private FendeVioResourceName _detailFilePath;
        
        public AssemblyBase()
        {
            // Each new instance gets its own ObjectId string, so an assembly that has not been
            // saved already has a unique Id.
            Id = ObjectId.GenerateNewId().ToString();
            // The part lists start empty rather than null; they are typed as IReadOnlyList, so
            // changing their contents means assigning a new list.
            AssemblyParts = new List<AssemblyPart>();
            SpliceParts = new List<AssemblyPart>();
            EndDamParts = new List<AssemblyPart>();
            SpliceConfigurationModel = new SpliceConfigurationModel();
            JoineryOptions = new List<JoineryOption>();
        }

        /// <summary>
        /// The base class gives no implementation, so each subclass decides how deep its copy goes.
        /// </summary>
        public abstract AssemblyBase DeepCopy();

        /// <summary>
        /// Stored as a BSON ObjectId but exposed as a string, so the string must be in valid
        /// ObjectId form when the document is written.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        public AssemblyType Type { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public FendeVioResourceName DetailFilePath
        {
            get => _detailFilePath;
            set
            {
                // A non-null name whose ResourceType is anything other than "asm-profile" is
                // stored as null without any error, while null itself passes through. For example,
                // a name of type "asm-profile" is kept, and any other type clears the field.
                if (value != null && value.ResourceType != "asm-profile")
                    _detailFilePath = null;
                else
                    _detailFilePath = value;
            }
        }
        public FendeVioResourceName EngineeringDetail { get; set; }
        public string EngineeringBlockName { get; set; }
        public string DetailLabel { get; set; }
        public IReadOnlyList<AssemblyPart> AssemblyParts { get; set; }
        public IReadOnlyList<AssemblyPart> SpliceParts { get; set; }
        public IReadOnlyList<AssemblyPart> EndDamParts { get; set; }
        public SpliceConfigurationModel SpliceConfigurationModel { get; set; }
        public string GlassStopAssemblyId { get; set; }
        public GlassStopSide GlassStopSide { get; set; }
        public string SecondaryGlassStopAssemblyId { get; set; }
        public ContinuousType? ContinuousType { get; set; }

        /// <summary>
        /// CadFile holds bytes only in memory: it is neither stored in MongoDB nor written by
        /// Json.NET.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public byte[] CadFile { get; set; }
        public bool JoineryRequired { get; set; }
        public bool HasScrewSplineOption { get; set; }
        public List<JoineryOption> JoineryOptions { get; set; }

        /// <summary>
        /// The constructor does not set FabRules, and it is left out of the stored document while
        /// it is null.
        /// </summary>
        [BsonIgnoreIfNull]
        public List<FabRuleBase> FabRules { get; set; }
        /// <summary>
        /// Returns true only for the seven leaf-related types listed; any other value, including
        /// door types not listed here, gives false.
        /// </summary>
        public static bool IsDoorLeafComponent(AssemblyType assemblyType)
        {
            return assemblyType == AssemblyType.DoorLockRail || assemblyType == AssemblyType.DoorHingeRail ||
                   assemblyType == AssemblyType.DoorTopRailProfile ||
                   assemblyType == AssemblyType.DoorBottomRailProfile ||
                   assemblyType == AssemblyType.DoorTopRail ||
                   assemblyType == AssemblyType.DoorBottomRail ||
                   assemblyType == AssemblyType.DoorLeaf;
        }

        /// <summary>
        /// Matches a fixed set of fifteen frame types. DoorHead, DoorThreshold, DoorHingeJamb and
        /// DoorLockJamb also appear in the mullion checks below, so one type can fall into both
        /// groups.
        /// </summary>
        public static bool IsDoorFrameComponent(AssemblyType assemblyType)
        {
            return assemblyType == AssemblyType.DoorHingeJamb || assemblyType == AssemblyType.DoorLockJamb ||
                   assemblyType == AssemblyType.DoorHead || assemblyType == AssemblyType.DoorThreshold ||
                   assemblyType == AssemblyType.HeadJambHydra || assemblyType == AssemblyType.SillJambHydra ||
                   assemblyType == AssemblyType.HeadSillJambHydra ||
                   assemblyType == AssemblyType.HeadSillJambHydraFlex ||
                   assemblyType == AssemblyType.HeadSillJambExt || assemblyType == AssemblyType.HeadSillJambExtFlex ||
                   assemblyType == AssemblyType.HeadHydra || assemblyType == AssemblyType.HeadHydraFlex ||
                   assemblyType == AssemblyType.HeadExt || assemblyType == AssemblyType.HeadExtFlex ||
                   assemblyType == AssemblyType.DoorHeadExtIS;
        }
    }

    public abstract class AssemblyBaseWithProfile : AssemblyBase
    {
        public double Profile { get; set; }
        /// <summary>
        /// Reveal is left out of the stored document while it holds its default, which for a
        /// nullable double is null.
        /// </summary>
        [BsonIgnoreIfDefault]
        public double? Reveal { get; set; }

        /// <summary>
        /// DoorHead and DoorThreshold count as horizontal mullions here, although they are also
        /// door-frame components.
        /// </summary>
        public static bool IsATypeOfHorizontalMullion(AssemblyType assemblyType)
        {
            return assemblyType == AssemblyType.HorizontalProfile || assemblyType == AssemblyType.HeadHMull ||
                   assemblyType == AssemblyType.HeadHang || assemblyType == AssemblyType.DoorHead || assemblyType == AssemblyType.DoorThreshold;
        }

        /// <summary>
        /// DoorHingeJamb and DoorLockJamb count as vertical mullions here, and they are also
        /// door-frame components.
        /// </summary>
        public static bool IsATypeOfVerticalMullion(AssemblyType assemblyType)
        {
            return assemblyType == AssemblyType.JambProfile2 || assemblyType == AssemblyType.VertProfile2 ||
                   assemblyType == AssemblyType.StackJacket || assemblyType == AssemblyType.DoorHingeJamb || assemblyType == AssemblyType.DoorLockJamb;
        }
    }
}
