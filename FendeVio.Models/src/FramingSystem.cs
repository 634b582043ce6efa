/*
 * Stores a framing system with its assemblies, lineal components, accessory lists, joint
 * assemblies, glazing options and stop-adapter options, plus validated dimensions and behaviour
 * flags. GetReferencedPartNumbers collects every part number those collections point at, and
 * ClearAllParts empties the same references while keeping the collections themselves. When a
 * deserializer that honours ISupportInitialize calls EndInit, older documents are upgraded step by
 * step to LATEST_FS_VERSION. DeepCopy and CreateJsonSerializerSettings both rely on the same three
 * converters to rebuild polymorphic assemblies, parts and fabrications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using FendeVio.Fabricate.Models;
using FendeVio.Fabricate.Models.Json;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Json;

namespace FendeVio.Models
{
    public class FramingSystem : MongoModel, IVendorObject, ISystemOfParts, ISupportInitialize
    {
        /// <summary>
        /// EndInit returns at once for a document at this version and otherwise raises Version to
        /// it.
        /// </summary>
        public const int LATEST_FS_VERSION = 3;
        public const int MINIMUM_FS_VERSION = 2;

        [BsonRepresentation(BsonType.ObjectId)]
        public String Id { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public String DatasetId { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        public String OriginalId { get; set; }
        [BsonRepresentation(BsonType.ObjectId)]
        public String VendorId { get; set; }
        [Required]
        public String Description { get; set; }
        [Required]
        public String Series { get; set; }

        /// <summary>
        /// The Range and StringLength limits are enforced only when DataAnnotations validation
        /// runs, not when a property is set.
        /// </summary>
        [Range(0.0625, 3d)]
        public double GlassThickness { get; set; }
        [Range(0d, 10d)]
        public double Profile { get; set; }
        [Range(0d, 2d)]
        public double TopCaulkJoint { get; set; }
        [Range(0d, 2d)]
        public double LeftCaulkJoint { get; set; }
        [Range(0d, 2d)]
        public double BottomCaulkJoint { get; set; }
        [Range(0d, 2d)]
        public double RightCaulkJoint { get; set; }
        [Required]
        public String GlazingMethod { get; set; }
        public SsgTypesEnum SsgType { get; set; }
        [Required]
        public String GlassPosition { get; set; }

        [Range(0, 9)]
        public double DefaultHorizontalGlassBite { get; set; }

        [Range(0, 9)]
        public double DefaultVerticalGlassBite { get; set; }

        public bool HasContinuousHead { get; set; }

        public bool HasContinuousSill { get; set; }

        public bool DoorJambsInterruptContinuousHead { get; set; }

        public bool DoorJambsInterruptContinuousSill { get; set; }

        public bool WallJambsInterruptContinuousHead { get; set; }

        public bool WallJambsInterruptContinuousSill { get; set; }

        public bool WallJambsInterruptHead { get; set; }

        public bool WallJambsInterruptSill { get; set; }

        public bool SubframeAdjacentVerticalsDoNotInterruptPerimeterCaulk { get; set; }

        [StringLength(2048)]
        public String Notes { get; set; }

        public string CadFilePath { get; set; }
        public FendeVioResourceName EngineeringDetails { get; set; }

        /// <summary>
        /// When Fabrications is null it is left out of the stored document.
        /// </summary>
        [BsonIgnoreIfNull]
        public FramingSystemFabrications Fabrications { get; set; }


        [StringLength(256)]
        public string Url { get; set; }

        /// <summary>
        /// The lists start empty so that GetReferencedPartNumbers and ClearAllParts can enumerate a
        /// new instance without null checks. A deserializer that sets these properties replaces the
        /// lists.
        /// </summary>
        public FramingSystem()
        {
            Assemblies = new List<FramingSystemAssembly>();
            LinealComponents = new List<LinealComponent>();
            AccessoryLists = new List<AccessoryList>();
            GlazingOptions = new List<GlazingOption>();
            SsgGlazingOptions = new List<GlazingOption>();
            StopAdaptorOptions = new List<StopAdapterOption>();
        }

        public List<FramingSystemAssembly> Assemblies { get; set; }

        public List<LinealComponent> LinealComponents { get; set; }

        public List<AccessoryList> AccessoryLists { get; set; }

        /// <summary>
        /// These are typed as IEnumerable, so ClearAllParts clears the options' fields in place
        /// rather than the sequences.
        /// </summary>
        public IEnumerable<GlazingOption> GlazingOptions { get; set; }
        public IEnumerable<GlazingOption> SsgGlazingOptions { get; set; }

        public IEnumerable<StopAdapterOption> StopAdaptorOptions { get; set; }

        public List<JointConfiguration> JointAssemblies { get; set; } = new List<JointConfiguration>();


        public bool HasFaceCovers { get; set; }
        /// <summary>Whether the joints of verticals at the sill and head count as member-to-member joints.</summary>
        public bool IncludeVerticalJointsAtSillAndHead { get; set; }

        public bool HasPressurePlates { get; set; }


        /// <summary>
        /// These obsolete stop settings are still read by EndInit's version-3 step to build the
        /// first StopAdapterOption.
        /// </summary>
        [Obsolete("Going onto assembly stop options")]
        public bool StopsOnAllLites { get; set; }
        [Obsolete("Going onto assembly stop options")]
        public String VerticalStopId { get; set; }
        [Obsolete("Going onto assembly stop options")]
        public String HorizontalStopId { get; set; }

        [Obsolete("Going onto assembly stop options")]
        public ContinuousType ContinuousType { get; set; }

        public double Depth { get; set; }

        public DateTime LastModified { get; set; }

        [BsonIgnoreIfNull]
        public DateTime? PublishAfter { get; set; }


        [BsonRepresentation(BsonType.String)]
        [JsonConverter(typeof(StringEnumConverter))]
        public FrameCategory Category { get; set; }

        public string Type { get; set; }

        public double HorizontalAdaptorATD { get; set; }
        public double VerticalAdatporATD { get; set; }
        public double VerticalGasketATD { get; set; }
        public double HorizontalGasketATD { get; set; }
        public double GasketAllowance { get; set; }

        public bool IsVerticalAdaptorContinuous { get; set; }

        public bool VerticalSsgAdaptorIsFullWidth { get; set; }

        /// <summary>
        /// Returns the distinct, non-blank part numbers drawn from assembly, splice, end-dam,
        /// lineal, accessory, joint and glazing references. For example, assembly parts "A", "A"
        /// and "" plus a glazing gasket "B" give {"A", "B"}. The set uses the default ordinal,
        /// case-sensitive string comparison.
        /// </summary>
        public HashSet<String> GetReferencedPartNumbers()
        {
            // Assumes Assemblies, LinealComponents, AccessoryLists and their nested part lists are
            // non-null; an assembly's null part lists, which ClearAllParts keeps, count as empty.
            var partNumbers = this.Assemblies.SelectMany(a => a.AssemblyParts ?? new List<AssemblyPart>()).Select(ap => ap.PartNumber).ToList();

            partNumbers.AddRange(this.Assemblies.SelectMany(a => a.SpliceParts ?? new List<AssemblyPart>()).Select(ap => ap.PartNumber));
            partNumbers.AddRange(this.Assemblies.SelectMany(a => a.EndDamParts ?? new List<AssemblyPart>()).Select(ap => ap.PartNumber));
            partNumbers.AddRange(this.LinealComponents.SelectMany(lc => lc.Parts).Select(lcp => lcp.PartNumber));
            partNumbers.AddRange(this.AccessoryLists.SelectMany(al => al.AccessoryParts).Select(ap => ap.PartNumber));

            // Each joint assembly's bridge, plug and per-joint lists must be non-null, or
            // SelectMany throws.
            if (JointAssemblies.Any())
            {
                partNumbers.AddRange(JointAssemblies.SelectMany(ja => ja.BridgeParts).Select(ap=>ap.PartNumber).Distinct());
                partNumbers.AddRange(JointAssemblies.SelectMany(ja => ja.PlugParts).Select(ap => ap.PartNumber).Distinct());
                partNumbers.AddRange(JointAssemblies.SelectMany(ja => ja.PerJointParts).Select(ap => ap.PartNumber).Distinct());
            }

            // Both the regular and the SSG glazing options contribute their gasket, adaptor,
            // setting and fastener ids.
            AddGlazingParts(partNumbers, this.GlazingOptions);
            AddGlazingParts(partNumbers, this.SsgGlazingOptions);

            // This drops null, empty and whitespace entries, including those added by
            // AddGlazingParts, which only skips nulls.
            partNumbers.RemoveAll(String.IsNullOrWhiteSpace);

            return new HashSet<String>(partNumbers.Distinct());
        }

        /// <summary>
        /// Appends the non-null part ids of each option in order. glazingOptions must be non-null.
        /// </summary>
        private static void AddGlazingParts(List<string> partNumbers, IEnumerable<GlazingOption> glazingOptions)
        {
            foreach (var op in glazingOptions)
            {

                if (op.ExteriorGasket != null)
                {
                    partNumbers.Add(op.ExteriorGasket);
                }
                if (op.InteriorGasket != null)
                {
                    partNumbers.Add(op.InteriorGasket);
                }
                if (op.InteriorAdaptor != null)
                {
                    partNumbers.Add(op.InteriorAdaptor);
                }

                if (op.ExteriorAdaptor != null)
                {
                    partNumbers.Add(op.ExteriorAdaptor);
                }

                if (op.SettingBlock != null)
                {
                    partNumbers.Add(op.SettingBlock);
                }

                if (op.SettingChair != null)
                {
                    partNumbers.Add(op.SettingChair);
                }

                if (op.Fastener != null)
                {
                    partNumbers.Add(op.Fastener);
                }

            }
        }

        /// <summary>
        /// Newtonsoft settings for a framing system document: property names as declared, with the
        /// converters for the polymorphic assembly, part and fabrication types.
        /// </summary>
        public static JsonSerializerSettings CreateJsonSerializerSettings()
        {
            // These are the same converters that DeepCopy registers.
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new AssemblyPartConverter());
            settings.Converters.Add(new AssemblyBaseConverter());
            settings.Converters.Add(new FabricationBaseConverter());
            return settings;
        }

        /// <summary>
        /// Clones by serializing to JSON and deserializing back, so the copy shares no object
        /// references with this instance. Only members that Newtonsoft serializes survive the round
        /// trip.
        /// </summary>
        public FramingSystem DeepCopy()
        {
            var deserializationSettings = new JsonSerializerSettings();
            deserializationSettings.Converters.Add(new AssemblyPartConverter());
            deserializationSettings.Converters.Add(new AssemblyBaseConverter());
            deserializationSettings.Converters.Add(new FabricationBaseConverter());

            // The converters let the deserialize call pick the concrete assembly, part and
            // fabrication types for abstract members.
            return JsonConvert.DeserializeObject<FramingSystem>(JsonConvert.SerializeObject(this, deserializationSettings), deserializationSettings);
        }

        #region ISupportInitialize
        /// <summary>
        /// Nothing has to be prepared before properties are populated; all upgrade work happens in
        /// EndInit.
        /// </summary>
        public void BeginInit()
        {            
        }

        /// <summary>
        /// Runs the upgrade steps in order: null or below 1 becomes 1, below 2 becomes 2, below 3
        /// becomes 3. Each step sets Version, so the next condition sees the new value. For
        /// example, a version-1 document skips the first step, gets T1HVert reveals filled in, then
        /// gets stop options.
        /// </summary>
        public void EndInit()
        {

            // Any exception is swallowed. Version keeps the value of the last completed step, and
            // changes already made within the failing step remain.
            try
            {
                if (Version == LATEST_FS_VERSION)
                {
                    return;
                }

                // A missing Version counts as older than 1.
                if (Version == null || Version < 1)
                {

                    // The legacy ExData flag maps true to VerticalSsg and false to None, and is
                    // then removed so it is not carried forward. A non-boolean value throws at the
                    // cast and is caught below.
                    if (ExData != null && ExData.TryGetValue("isSsgSystem", out object ssg1))
                    {
                        SsgType = (bool)ssg1 ? SsgTypesEnum.VerticalSsg : SsgTypesEnum.None;
                        ExData.Remove("isSsgSystem");
                    }

                    // WindowWall gets face covers; CurtainWall gets face covers and pressure
                    // plates; other categories are left unchanged.
                    if (Category == FrameCategory.WindowWall)
                    {
                        HasFaceCovers = true;
                    }

                    if (Category == FrameCategory.CurtainWall)
                    {
                        HasFaceCovers = true;
                        HasPressurePlates = true;
                    }


                    Version = 1;
                }

                if (Version == null || Version < 2)
                {
                    // In continuous-head systems, a T1HVert assembly with no Reveal takes its
                    // Profile as the reveal. Existing reveals are kept.
                    if (HasContinuousHead)
                    {
                        foreach (var asm in this.Assemblies)
                        {

                            if (asm.Type == AssemblyType.T1HVert)
                            {
                                if (!asm.Reveal.HasValue)
                                {
                                    asm.Reveal = asm.Profile;
                                }
                            }
                        }
                    }

                    Version = 2;
                }

                // The earlier steps have set Version to at least 2 by this point, so it is never
                // null here.
                if (Version < LATEST_FS_VERSION)
                {
                    // This is the first version that supports stop adapters
                    if (this.StopsOnAllLites)
                    {
                        // Make the option that most accurately represents the existing FS
                        var stopAssembly = this.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.StopAssembly);

                        if (stopAssembly != null)
                        {
                            if (HorizontalStopId == null)
                            {
                                HorizontalStopId = stopAssembly.Id;
                            }

                            if (VerticalStopId == null)
                            {
                                VerticalStopId = stopAssembly.Id;
                            }
                        }

                        // The single option carries the vertical stop id twice, the horizontal
                        // stop id twice, the old ContinuousType and the Stop type. Both
                        // apply-to-all flags are true because this branch runs only when
                        // StopsOnAllLites is set.
                        var stopOption = new StopAdapterOption("Option #1", this.VerticalStopId, this.VerticalStopId, this.HorizontalStopId, this.HorizontalStopId, this.ContinuousType, StopAdapterType.Stop, null)
                        {
                            ApplyToAllRegularOpenings = this.StopsOnAllLites,
                            ApplyToAllOperableWindowOpenings = this.StopsOnAllLites
                        };

                        this.StopAdaptorOptions = new List<StopAdapterOption>() { stopOption };
                    }
                    else
                    {
                        // Without StopsOnAllLites, any stop options that were already loaded are
                        // replaced by an empty list.
                        this.StopAdaptorOptions = new List<StopAdapterOption>();
                    }

                    this.Version = 3;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion


        /// <summary>
        /// Removes every part reference but keeps assemblies, lists and options. Assembly part
        /// lists are replaced only when non-null, so a null list stays null, which
        /// GetReferencedPartNumbers treats as empty.
        /// </summary>
        public void ClearAllParts()
        {
            foreach (var asm in this.Assemblies)
            {
                if (asm.AssemblyParts != null) asm.AssemblyParts = new List<AssemblyPart>();
                if (asm.SpliceParts != null) asm.SpliceParts = new List<AssemblyPart>();
                if (asm.EndDamParts != null) asm.EndDamParts = new List<AssemblyPart>();
            }

            foreach (var al in this.AccessoryLists)
            {
                // This clears the list in place, so AccessoryParts must be non-null, and any other
                // holder of the same list sees it emptied.
                al.AccessoryParts.Clear();
            }

            foreach (var lc in this.LinealComponents)
            {
                // Lineal parts are replaced even when they were null.
                lc.Parts = new List<LinealPart>();
            }

            // Nulling these ids removes them from GetReferencedPartNumbers, because
            // AddGlazingParts skips null ids.
            foreach (var opt in this.GlazingOptions)
            {
                opt.InteriorGasket = null;
                opt.ExteriorGasket = null;
                opt.InteriorAdaptor = null;
                opt.ExteriorAdaptor = null;
                opt.Fastener = null;
                opt.SettingBlock = null;
                opt.SettingChair = null;
            }

            foreach (var opt in this.SsgGlazingOptions)
            {
                opt.InteriorGasket = null;
                opt.ExteriorGasket = null;
                opt.InteriorAdaptor = null;
                opt.ExteriorAdaptor = null;
                opt.Fastener = null;
                opt.SettingBlock = null;
                opt.SettingChair = null;
            }
        }
    }
}
