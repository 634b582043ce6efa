using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using FendeVio.CommonModels;
using FendeVio.Models.Json;

namespace FendeVio.Models;

[BsonIgnoreExtraElements]
public class Job : MongoModel, IVendorObject, System.ComponentModel.ISupportInitialize
{
    /// <summary>
    /// Leaves the bulky part and cut lists out of metadata JSON and uses camel case.
    /// </summary>
    private sealed class MetadataGenerationContractResolver : DefaultContractResolver
    {
        private static readonly HashSet<string> ExcludedJobProperties =
            new HashSet<string>
            {
                    nameof(Job.Parts),
                    nameof(Job.CutListModifications),
                    nameof(Job.FinalPartAdjustments),
                    nameof(Job.Inventory)
            };

        public MetadataGenerationContractResolver()
        {
            NamingStrategy = new CamelCaseNamingStrategy();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Only Job's own properties are excluded, so members with the same names on other
            // types still serialize.
            if (property.DeclaringType == typeof(Job) &&
                ExcludedJobProperties.Contains(property.UnderlyingName ?? string.Empty))
            {
                property.ShouldSerialize = _ => false;
            }

            return property;
        }
    } // class MetadataGenerationContractResolver

    public const int LATEST_VERSION = 1;

    /// <summary>
    /// Lists start empty so a new job never has null collections.
    /// </summary>
    public Job()
    {
        Elevations = new List<Elevation>();
        FramingSystems = new List<FramingSystem>();
        Entrances = new List<Entrance>();
        LaborRulesets = new List<LaborRuleset>();
        Parts = new List<Part>();
        CutListModifications = new List<CutListModification>();
        GlassListModifications = new List<GlassCutModification>();
        FinalPartAdjustments = new List<MiscPartListItem>();
        GlassProducts = new List<GlassProduct>();
        Inventory = new List<InventoryItem>();
        Finishes = new List<Finish>();
        SilencedCodes = new List<string>();
        OperableWindowTemplates = new List<OperableWindowTemplate>();
        NewTitleBlockAttributes = new List<CoverPageAttribute>();
        TitleBlockImageMappings = new List<ImageMapping>();
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string FinishId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId { get; set; }

    /// <summary>
    /// Foreign key to the GlassDataset that owns this record.
    /// Null only for records not yet persisted after migration;
    /// all persisted records will have this populated by Step 6.
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string? DatasetId { get; set; }


    [Required(ErrorMessage = "A job name is required.")]
    [StringLength(75, MinimumLength = 3,
        ErrorMessage = "Job name must be more than 3 characters.")]
    public string Name { get; set; }

    public string? Status { get; set; }

    public DateTime? BidDate { get; set; }

    public string? Estimator { get; set; }

    public string? CompanyName { get; set; }

    public string? Phone { get; set; }

    public string? Email { get; set; }



    public CoverPageProfile? CoverPageProfile { get; set; }

    /// <summary>
    /// timestamp when the user last opened this job
    /// </summary>
    public DateTime LastOpened { get; set; }

    /// <summary>
    /// timestamp when the user last made changes to this job
    /// </summary>
    public DateTime LastModified { get; set; }

    public DateTime? CreatedAt { get; set; }

    public List<Elevation> Elevations { get; set; }

    public List<FramingSystem> FramingSystems { get; set; }

    public List<Entrance> Entrances { get; set; }

    [JsonProperty("laborConfigurations")]
    [BsonElement("laborConfigurations")]
    public List<LaborRuleset> LaborRulesets { get; set; }

    public List<OperableWindowTemplate> OperableWindowTemplates { get; set; }

    public List<Finish> Finishes { get; set; }

    public List<Part> Parts { get; set; }

    public List<MiscPartListItem> FinalPartAdjustments { get; set; }

    public List<CutListModification> CutListModifications { get; set; }

    public List<GlassCutModification> GlassListModifications { get; set; }

    public List<GlassProduct> GlassProducts { get; set; }

    public List<InventoryItem> Inventory { get; set; }

    /// <summary>
    /// Defaults to 1/8 and must stay between 0 and 4.
    /// </summary>
    [Range(0, 4, ErrorMessage = "The saw blade thickness must be between 0 and 4")]
    public double SawBladeThickness { get; set; } = 0.125;

    public JobSettings Settings { get; set; } = new JobSettings();

    /// <summary>
    /// Optional per-job notes — a user-entered free-form note.
    /// </summary>
    public string? Notes { get; set; }

    public double Area { get; set; }

    public double LengthAddForRakedCuts { get; set; }

    public double LengthAddForArchedCuts { get; set; }

    public bool IsTestJob { get; set; }

    public bool IsReadOnly { get; set; }

    public decimal Fabrication { get; set; }

    public decimal Installation { get; set; }

    public MarkupSummary? MarkupSummary { get; set; }


    public LaborSettings? LaborConfiguration { get; set; }

    public string? Owner { get; set; }

    public Finish? Finish { get; set; }

    public Vendor? Vendor { get; set; } = null;

    [JsonIgnore]
    public string? VendorName => this.Vendor?.Name;


    [JsonIgnore]
    public int ElevationsCount => this.Elevations?.Count ?? 0;


    public string? FinishName { get; set; }

    public List<CoverPageAttribute> NewTitleBlockAttributes { get; set; }

    public List<ImageMapping> TitleBlockImageMappings { get; set; }

    public Contact? Architect { get; set; }

    public Contact? Developer { get; set; }

    public Contact? Contractor { get; set; }

    public string? GlassPONumber { get; set; }

    public string? FinalPartsPONumber { get; set; }

    public ReportHeaderMapping? ReportHeaderMapping { get; set; }

    public List<GlassType>? CustomGlassTypes { get; set; } = null;

    public List<string> SilencedCodes { get; set; }

    public void BeginInit()
    {

    } // Method BeginInit

    /// <summary>
    /// Runs after deserialization to fill defaults and upgrade old stored data.
    /// </summary>
    public void EndInit()
    {
        object? value = default;

        try
        {
            // Jobs saved without a header mapping get the default one.
            this.ReportHeaderMapping ??= ReportHeaderMapping.CreateDefault()!;


            // The address migration runs before the version check, so it applies to every job,
            // already-upgraded ones included.
            this.MigrateMarkupSummaryAddresses();
            
            if (Version == 1) return;

            if (Version == null || Version < 1)
            {
                // Legacy title-block attributes from ExData become new attributes only when the
                // value is a non-empty dictionary.
                if (ExData != null && ExData.TryGetValue("titleBlockAttributes", out value) == true
                    && (value as Dictionary<string, object>)!=null &&
                    (value as Dictionary<string, object>)!.Count > 0)
                {
                    var legacyAttributes = ((value as Dictionary<string, object>)!).Select(a => new CoverPageAttribute(a.Key, null , a.Value as string, true));
                    this.NewTitleBlockAttributes.AddRange(legacyAttributes);
                }
                //finish up
                this.Version = 1;
            }
        }
        catch (Exception ex) { /*swallow and continue*/ }
    } // Method EndInit
    
    /// <summary>
    /// Project owner-address fields moved from three narrow labelled lines (Address1/2/City)
    /// to a single multi-line textarea (Address). Read-time migration: build the new Address
    /// value from the legacy lines when the new property is empty, then null the legacy
    /// properties so the next save writes only Address. Pure in-memory; no JSON write-back.
    /// </summary>
    private void MigrateMarkupSummaryAddresses()
    {
        MarkupSummary? summary = this.MarkupSummary;
        if (summary is null) return;

        if (string.IsNullOrEmpty(summary.Address))
        {
            string combined = JoinNonEmptyLines(summary.Address1, summary.Address2, summary.City);
            if (combined.Length > 0) summary.Address = combined;
        }
        // Legacy lines are cleared even when Address already held a value, so the next save writes
        // only Address.
        summary.Address1 = null;
        summary.Address2 = null;
        summary.City = null;

        if (string.IsNullOrEmpty(summary.ContractorAddress))
        {
            string combinedContractor = JoinNonEmptyLines(
                summary.ContractorAddress1, summary.ContractorAddress2, summary.ContractorCity);
            if (combinedContractor.Length > 0) summary.ContractorAddress = combinedContractor;
        }
        summary.ContractorAddress1 = null;
        summary.ContractorAddress2 = null;
        summary.ContractorCity = null;
    } // Method MigrateMarkupSummaryAddresses

    private static string JoinNonEmptyLines(params string?[] lines)
    {
        // Blank lines are skipped, so three empty legacy fields give an empty string and leave
        // Address untouched.
        var nonEmpty = lines.Where(l => !string.IsNullOrWhiteSpace(l));
        return string.Join("\r\n", nonEmpty);
    } // Method JoinNonEmptyLines

    //NOTE: I didn't override the ToString() method, in case that value would be used in report templates
    //or mail merges.

    public Job DeepCopy() 
    {
        // Copying by JSON round trip with the shared settings means properties that settings skip
        // are not copied.
        var settings = JsonSettings.CreateJsonSettings();
        string serializedJob = JsonConvert.SerializeObject(this, settings);
        return JsonConvert.DeserializeObject<Job>(serializedJob, settings)!;
    } // Method DeepCopy

    public string ToMetadataGenerationJson()
    {
        var settings = JsonSettings.CreateJsonSettings();
        settings.ContractResolver = new MetadataGenerationContractResolver();
        return JsonConvert.SerializeObject(this, settings);
    } // Method ToMetadataGenerationJson

    public static Job FromJson(string json)
    {
        return JsonConvert.DeserializeObject<Job>(
            json,
            JsonSettings.CreateJsonSettings())
            ?? throw new InvalidOperationException("Failed to deserialize a Job from JSON.");
    } // Method FromJson

    /// <summary>
    /// to be used when doing actions on the Job - such as for example providing a list of glass types to be used in the Job.
    /// Not to be used when saving the job itself, in that case use <attrib>CustomGlassTypes</attrib> only.
    /// </summary>
    /// <returns></returns>
    public List<GlassType> GetGlassTypes()
    {
        // Custom types are added as copies after the predefined ones, so changing the result does
        // not change CustomGlassTypes.
        var result = GlassTypes.GetPredefinedTypes();
        if (CustomGlassTypes != null)
            result.AddRange(CustomGlassTypes.Select(x=>new GlassType(x.GlassTypeName){DatasetId = x.DatasetId, Id =x.Id,DisplayColor=x.DisplayColor}).ToList() ?? new List<GlassType>());
        return result;
    } // Method GetGlassTypes

    public IReadOnlyDictionary<string, Part> GetPartsByPartNumberSnapshot()
    {
        var result = new Dictionary<string, Part>();
        foreach (var part in Parts)
        {
            // On duplicate part numbers the first part is kept; the result is a separate
            // dictionary and does not follow later changes to Parts.
            result.TryAdd(part.PartNumber, part);
        }

        return result;
    } // Method GetPartsByPartNumberSnapshot
} // class Job
