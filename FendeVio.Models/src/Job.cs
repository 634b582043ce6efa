/*
 * Holds a job document loaded from MongoDB or JSON; the constructor gives every collection an
 * empty list. EndInit runs after the object is populated: it fills in a default report header
 * mapping and folds legacy markup-summary address lines into single fields. For documents below
 * LATEST_VERSION it also moves title block attributes out of the extra data into
 * NewTitleBlockAttributes. DeepCopy and FromJson go through JSON with the shared settings, while
 * ToMetadataGenerationJson uses its own resolver to leave out four lists. Glass type and part
 * lookups are built fresh on each call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;
using FendeVio.CommonModels;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class Job : MongoModel, IVendorObject, ISupportInitialize
    {
        /// <summary>
        /// Raise this together with a new step in EndInit; documents already stored at this version
        /// skip the title block migration entirely.
        /// </summary>
        public const int LATEST_VERSION = 1; // used to determine if the document needs to be updated to the latest version

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string FinishId { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string VendorId { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string DatasetId { get; set; }

        [Required(ErrorMessage = "A job name is required.")]
        [StringLength(maximumLength: 75, MinimumLength = 3,
            ErrorMessage = "Job name must be more than 3 characters.")]
        public string Name { get; set; }

        public string Status { get; set; }
        public DateTime? BidDate { get; set; }
        public string Estimator { get; set; }
        public string CompanyName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public CoverPageProfile CoverPageProfile { get; set; }
        public DateTime LastOpened { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime? CreatedAt { get; set; }
        public List<Elevation> Elevations { get; set; }
        public List<FramingSystem> FramingSystems { get; set; }
        public List<Entrance> Entrances { get; set; }

        /// <summary>
        /// Stored and serialized as laborConfigurations in both BSON and JSON; changing that name
        /// would stop existing documents from loading into this list.
        /// </summary>
        [BsonElement("laborConfigurations")]
        [JsonProperty("laborConfigurations")]
        public List<LaborRuleset> LaborRulesets { get; set; }

        public List<OperableWindowTemplate> OperableWindowTemplates { get; set; }
        public List<Finish> Finishes { get; set; }
        public List<Part> Parts { get; set; }
        public List<MiscPartListItem> FinalPartAdjustments { get; set; }
        public List<CutListModification> CutListModifications { get; set; }
        public List<GlassCutModification> GlassListModifications { get; set; }
        public List<GlassProduct> GlassProducts { get; set; }
        public List<InventoryItem> Inventory { get; set; }
        public string Notes { get; set; }
        public double Area { get; set; }
        public double LengthAddForRakedCuts { get; set; }
        public double LengthAddForArchedCuts { get; set; }

        [Range(0, 4, ErrorMessage = "The saw blade thickness must be between 0 and 4")]
        public double SawBladeThickness { get; set; } = 0.125;

        public BulkheadFillerRuleSource BulkheadFillerRuleSource { get; set; }
        public JobSettings Settings { get; set; } = new JobSettings();
        public bool IsTestJob { get; set; }
        public bool IsReadOnly { get; set; }
        public decimal Fabrication { get; set; }
        public decimal Installation { get; set; }
        public MarkupSummary MarkupSummary { get; set; }

        public LaborSettings LaborConfiguration { get; set; }
        public string Owner { get; set; }
        public Finish Finish { get; set; }

        public Vendor? Vendor {get; set; }

        [JsonIgnore] public string? VendorName => Vendor?.Name;
        [JsonIgnore] public int ElevationsCount => Elevations?.Count ?? 0;

        public string FinishName { get; set; }
        public List<CoverPageAttribute> NewTitleBlockAttributes { get; set; }
        public List<ImageMapping> TitleBlockImageMappings { get; set; }
        public Contact Architect { get; set; }
        public Contact Developer { get; set; }
        public Contact Contractor { get; set; }
        public string GlassPONumber { get; set; }
        public string FinalPartsPONumber { get; set; }
        /// <summary>
        /// A mapping of fields to job report headers... the mapping can contain a single item.
        /// A job could contain more than one.
        /// </summary>
        [BsonSerializer(typeof(TolerantReportHeaderMappingBsonSerializer))]
        public ReportHeaderMapping ReportHeaderMapping { get; set; }

        public List<GlassType> CustomGlassTypes { get; set; }
        public List<string> SilencedCodes { get; set; }

        /// <summary>
        /// With these empty lists, code can add to the collections of a new job without null
        /// checks, and a document that lacks one of these fields keeps its empty list.
        /// </summary>
        public Job()
        {
            Elevations = [];
            FramingSystems = [];
            Entrances = [];
            LaborRulesets = [];
            Parts = [];
            CutListModifications = [];
            GlassListModifications = [];
            FinalPartAdjustments = [];
            GlassProducts = [];
            Inventory = [];
            Finishes = [];
            SilencedCodes = [];
            OperableWindowTemplates = [];
            NewTitleBlockAttributes = [];
            TitleBlockImageMappings = [];
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            // Any exception is discarded so loading still succeeds; a failure before Version is
            // set leaves the document unmigrated, so the migration is tried again on the next
            // load.
            try
            {
                // Make sure a report header mapping exists.
                this.ReportHeaderMapping ??= ReportHeaderMapping.CreateDefault();
                // These two steps come before the version check so they apply on every load,
                // including documents already at LATEST_VERSION.
                MigrateMarkupSummaryAddresses();

                // Migrate titleblock attributes that were stored in a dictionary
                if (this.Version == LATEST_VERSION) return;

                if (this.Version == null || this.Version < LATEST_VERSION)
                {
                    // Only a non-empty Dictionary<string, object> under titleBlockAttributes is
                    // migrated; a null ExData, a missing key or another value type goes straight
                    // to setting the version.
                    if ((this.ExData?.TryGetValue("titleBlockAttributes", out var titleBlockAttributes) ?? false)
                        && titleBlockAttributes is Dictionary<string, object> dictTitleBlockAttributes
                        && dictTitleBlockAttributes.Count > 0)
                    {
                        // Each entry's key is passed first and its value, cast with as, third; a
                        // non-string value becomes null, e.g. {"Project": 12} gives a null value.
                        var newTitleBlockAttributes = dictTitleBlockAttributes.Select(a =>
                            new CoverPageAttribute(a.Key, null, a.Value as string, true));
                        this.NewTitleBlockAttributes.AddRange(newTitleBlockAttributes);
                    }

                    // Marking the document as version 1 keeps the migration from running again on
                    // a later load of the saved job.
                    this.Version = 1;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Converts the legacy 3-line MarkupSummary structure into single-line fields.
        /// Runs on every load, before the version check.
        /// </summary>
        private void MigrateMarkupSummaryAddresses()
        {
            // Running this twice changes nothing: after the first run the legacy fields are null
            // and their join is an empty string.
            var ms = this.MarkupSummary;
            if (ms == null) return;

            // An Address that is already present wins; otherwise Address1 "12 Main St", Address2
            // null and City "Springfield" become "12 Main St\r\nSpringfield".
            if (string.IsNullOrEmpty(ms.Address))
            {
                var joined = JoinNonEmptyLines(ms.Address1, ms.Address2, ms.City);
                if (joined.Length > 0)
                    ms.Address = joined;
            }
            // The legacy fields are cleared even when Address was already set, so their values are
            // dropped rather than merged.
            ms.Address1 = null;
            ms.Address2 = null;
            ms.City = null;

            if (string.IsNullOrEmpty(ms.ContractorAddress))
            {
                var joined = JoinNonEmptyLines(ms.ContractorAddress1, ms.ContractorAddress2, ms.ContractorCity);
                if (joined.Length > 0)
                    ms.ContractorAddress = joined;
            }
            ms.ContractorAddress1 = null;
            ms.ContractorAddress2 = null;
            ms.ContractorCity = null;
        }

        private static string JoinNonEmptyLines(params string[] lines)
        {
            // Null, empty and whitespace-only lines are dropped; if all are dropped the result is
            // an empty string, which callers treat as nothing to migrate.
            var nonEmpty = lines.Where(l => !string.IsNullOrWhiteSpace(l));
            return string.Join("\r\n", nonEmpty);
        }

        public Job DeepCopy()
        {
            // Round-trips through JSON with the shared settings, so members those settings do not
            // write, such as JsonIgnore properties, are not carried over, and computed ones are
            // rebuilt from the copied data.
            var settings = Json.JsonSettings.CreateJsonSettings();
            return JsonConvert.DeserializeObject<Job>(JsonConvert.SerializeObject(this, settings), settings);
        }

        /// <summary>
        /// Produces a trimmed JSON string for the metadata generation service.
        /// Excludes Parts, CutListModifications, FinalPartAdjustments, and Inventory
        /// which are large, rarely needed for metadata, and add significant payload size.
        /// </summary>
        public string ToMetadataGenerationJson()
        {
            var settings = Json.JsonSettings.CreateJsonSettings();
            // Replaces any resolver that CreateJsonSettings configured, so names come out in
            // camelCase from this resolver.
            settings.ContractResolver = new MetadataGenerationContractResolver();
            return JsonConvert.SerializeObject(this, settings);
        }

        /// <summary>
        /// Matched against the CLR member name, so the entries stay valid whatever JSON name a
        /// property is written under.
        /// </summary>
        private static readonly HashSet<string> ExcludedJobProperties = new()
        {
            nameof(Parts),
            nameof(CutListModifications),
            nameof(FinalPartAdjustments),
            nameof(Inventory)
        };

        private sealed class MetadataGenerationContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            public MetadataGenerationContractResolver()
            {
                NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy();
            }

            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(
                System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                // The DeclaringType check limits the exclusion to Job itself; a nested object with
                // its own property named Parts is still written.
                if (property.DeclaringType == typeof(Job) &&
                    ExcludedJobProperties.Contains(property.UnderlyingName ?? string.Empty))
                {
                    property.ShouldSerialize = _ => false;
                }

                return property;
            }
        }

        public static Job FromJson(string json)
        {
            // Throws instead of returning null when the JSON deserializes to nothing, e.g. the
            // literal null.
            return JsonConvert.DeserializeObject<Job>(json, Json.JsonSettings.CreateJsonSettings())
                   ?? throw new InvalidOperationException("Failed to deserialize a Job from JSON.");
        }

        public List<GlassType> GetGlassTypes()
        {
            // Built-in types come first, then new GlassType copies of the custom ones; entries
            // that repeat a built-in Id are kept.
            var glassTypes = GlassTypes.GetPredefinedTypes();
            if (CustomGlassTypes != null)
                glassTypes.AddRange(
                    CustomGlassTypes.Select(x => new GlassType(x.GlassTypeName)
                        { DatasetId = x.DatasetId, Id = x.Id, DisplayColor = x.DisplayColor }).ToList());
            return glassTypes;
        }

        public IReadOnlyDictionary<string, Part> GetPartsByPartNumberSnapshot()
        {
            var result = new Dictionary<string, Part>();
            // TryAdd keeps the first part for each part number and ignores later ones, and a null
            // PartNumber makes it throw. The dictionary is new on each call, but the Part objects
            // in it are shared with Parts.
            foreach (var part in Parts) result.TryAdd(part.PartNumber, part);
            return result;
        }
    }
}
