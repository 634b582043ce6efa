/*
 * Holds a job's derived report: an identity envelope tying it to one saved job and schema version,
 * plus a payload of details, totals, markup, export and alerts. ForSavedJob stamps a captured
 * payload with the job's id, token and modification time. MatchesToken later tells whether the
 * report is current for a given token and the current schema. JobReportContent converts only the
 * payload to and from JSON and BSON through one shared Content shape. In its JSON form, arrays of
 * objects become position-keyed objects, and reading reverses that.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FendeVio.Models;

/// <summary>
/// Canonical derived calculation and export state for one persisted job.
/// </summary>
[BsonIgnoreExtraElements]
public class JobReport
{
    /// <summary>
    /// Compared with exact double equality in MatchesToken. ForSavedJob writes this same constant,
    /// so a report stored with any other value, such as 1.0, never matches.
    /// </summary>
    public const double CurrentSchemaVersion = 1.1;
    public const string ReasonNoMarkupSummary = "NoMarkupSummary";
    public const string ReasonNoLaborConfiguration = "NoLaborConfiguration";

    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string VendorId { get; set; }

    /// <summary>
    /// Zero on a report built by FromJson or the default constructor until a caller sets it, which
    /// keeps MatchesToken false.
    /// </summary>
    public double SchemaVersion { get; set; }

    /// <summary>
    /// The token (JobModel.Token) of the job this report was captured from.
    /// </summary>
    public int SourceToken { get; set; }

    /// <summary>
    /// ForSavedJob copies SourceLastModified from Job.LastModified and sets GeneratedAt from
    /// DateTime.UtcNow when it builds the report.
    /// </summary>
    public DateTime SourceLastModified { get; set; }
    public DateTime GeneratedAt { get; set; }

    /// <summary>
    /// Non-null when the capture had nothing to derive: a stable reason code
    /// rather than a captured total set. Null on the success path.
    /// </summary>
    [BsonIgnoreIfNull]
    public string ReasonCode { get; set; }

    /// <summary>
    /// Details and Export start as empty instances and Alerts as an empty list. Totals and Markup
    /// stay null when absent and are then left out of the BSON document.
    /// </summary>
    public JobDetails Details { get; set; } = new();
    [BsonIgnoreIfNull]
    public JobReportTotals Totals { get; set; }
    [BsonIgnoreIfNull]
    public JobReportMarkup Markup { get; set; }
    public JobExport Export { get; set; } = new();
    public List<JobReportAlert> Alerts { get; set; } = [];

    /// <summary>
    /// True only when the schema version is current and the recorded token equals the given one.
    /// For example, SchemaVersion 1.1 with SourceToken 42 matches 42 but not 7, and SchemaVersion
    /// 1.0 matches nothing.
    /// </summary>
    public bool MatchesToken(int jobToken)
    {
        return SchemaVersion == CurrentSchemaVersion && SourceToken == jobToken;
    }

    /// <summary>
    /// Throws ArgumentNullException for a null job or capture. The envelope comes from the job. The
    /// payload comes from the capture, with null Details, Export and Alerts replaced by empty
    /// values. Totals and Markup pass through and may stay null. Payload objects are shared by
    /// reference, not copied.
    /// </summary>
    public static JobReport ForSavedJob(JobModel job, JobReport captured)
    {
        if (job == null)
            throw new ArgumentNullException(nameof(job));
        if (captured == null)
            throw new ArgumentNullException(nameof(captured));

        return new JobReport
        {
            Id = job.Id,
            DatasetId = job.DatasetId,
            VendorId = job.VendorId,
            SchemaVersion = CurrentSchemaVersion,
            SourceToken = job.Token,
            SourceLastModified = job.Job.LastModified,
            GeneratedAt = DateTime.UtcNow,
            ReasonCode = captured.ReasonCode,
            Details = captured.Details ?? new JobDetails(),
            Totals = captured.Totals,
            Markup = captured.Markup,
            Export = captured.Export ?? new JobExport(),
            Alerts = captured.Alerts ?? []
        };
    }
}

/// <summary>
/// Quote header text and dates. The optional dates are nullable, so an unset date stays null rather
/// than a default DateTime.
/// </summary>
[BsonIgnoreExtraElements]
public class JobDetails
{
    public string Name { get; set; }
    public string Status { get; set; }
    public string FinishName { get; set; }
    public string VendorName { get; set; }
    public string Notes { get; set; }
    public string CompanyName { get; set; }
    public string EstimatorName { get; set; }
    public string EstimatorEmail { get; set; }
    public string EstimatorAddress { get; set; }
    public string EstimatorPhone { get; set; }
    public string CustomerCompanyName { get; set; }
    public string CustomerName { get; set; }
    public string CustomerAddress { get; set; }
    public string CustomerEmail { get; set; }
    public string CustomerPhone { get; set; }
    public string QuoteString { get; set; }
    public DateTime? BidDate { get; set; }
    public DateTime? WorkStartDate { get; set; }
    public DateTime? WorkEndDate { get; set; }
    public DateTime? ValidUntil { get; set; }
    public DateTime? PaymentDueBy { get; set; }
    public string SectionsBid { get; set; }
    public string Exclusions { get; set; }
    public string QuoteNotes { get; set; }
}

/// <summary>
/// Monetary amounts of the report, all decimal. Unknown stored elements are ignored on read, so
/// documents carrying extra fields still load.
/// </summary>
[BsonIgnoreExtraElements]
public class JobReportTotals
{
    public decimal StockMaterial { get; set; }
    public decimal EntrancesMaterial { get; set; }
    public decimal MiscMaterial { get; set; }
    public decimal GlassMaterial { get; set; }
    public decimal TotalMetal { get; set; }
    public decimal MetalAdjustments { get; set; }
    public decimal MetalSurcharge { get; set; }
    public decimal StockSurcharge { get; set; }
    public decimal EntrancesSurcharge { get; set; }
    public decimal MiscSurcharge { get; set; }
    public decimal StockMarkup { get; set; }
    public decimal EntrancesMarkup { get; set; }
    public decimal MiscMarkup { get; set; }
    public decimal MetalAndMiscMarkup { get; set; }
    public decimal MetalMiscMarkupTaxTotal { get; set; }
    public decimal GlassAdjustments { get; set; }
    public decimal GlassSurcharge { get; set; }
    public decimal GlassMarkup { get; set; }
    public decimal GlassMarkupTaxTotal { get; set; }
    public decimal MaterialTax { get; set; }
    public decimal MaterialSubtotal { get; set; }
    public decimal TotalMaterial { get; set; }
    public decimal Fabrication { get; set; }
    public decimal Installation { get; set; }
    public decimal Glazing { get; set; }
    public decimal MiscLabor { get; set; }
    public decimal LaborAdjustments { get; set; }
    public decimal JobLabor { get; set; }
    public decimal LaborSubtotal { get; set; }
    public decimal FabricationMarkup { get; set; }
    public decimal InstallationMarkup { get; set; }
    public decimal GlazingMarkup { get; set; }
    public decimal MiscLaborMarkup { get; set; }
    public decimal LaborMarkup { get; set; }
    public decimal LaborTax { get; set; }
    public decimal TotalLabor { get; set; }
    public decimal OutsideCosts { get; set; }
    public decimal OutsideMarkup { get; set; }
    public decimal OutsideTax { get; set; }
    public decimal TotalOutsideCosts { get; set; }
    public decimal MarkupSubtotal { get; set; }
    public decimal JobGrandTotal { get; set; }
}

/// <summary>
/// Rates paired with their override flags. IncludeAreaMetrics and IncludeMarkupAndSurchargeTotals
/// are nullable, so an unset choice stays distinct from false.
/// </summary>
[BsonIgnoreExtraElements]
public class JobReportMarkup
{
    public decimal MetalSurchargeRate { get; set; }
    public decimal GlassSurchargeRate { get; set; }
    public decimal MetalAndMiscMarkupRate { get; set; }
    public decimal GlassMarkupRate { get; set; }
    public decimal LaborMarkupRate { get; set; }
    public decimal OutsideCostsMarkupRate { get; set; }
    public decimal MaterialTaxRate { get; set; }
    public decimal LaborTaxRate { get; set; }
    public decimal OutsideCostsTaxRate { get; set; }
    public decimal SurchargeTaxRate { get; set; }
    public decimal StockMarkupRate { get; set; }
    public bool IsStockMarkupRateOverridden { get; set; }
    public decimal EntrancesMarkupRate { get; set; }
    public bool IsEntrancesMarkupRateOverridden { get; set; }
    public decimal MiscMarkupRate { get; set; }
    public bool IsMiscMarkupRateOverridden { get; set; }
    public decimal FabricationMarkupRate { get; set; }
    public bool IsFabricationMarkupRateOverridden { get; set; }
    public decimal InstallationMarkupRate { get; set; }
    public bool IsInstallationMarkupRateOverridden { get; set; }
    public decimal GlazingMarkupRate { get; set; }
    public bool IsGlazingMarkupRateOverridden { get; set; }
    public decimal MiscLaborMarkupRate { get; set; }
    public bool IsMiscLaborMarkupRateOverridden { get; set; }
    public bool MarkupIsTaxed { get; set; }
    public bool SurchargesAreMarkedUp { get; set; }
    public bool? IncludeAreaMetrics { get; set; }
    public bool? IncludeMarkupAndSurchargeTotals { get; set; }
    public decimal Area { get; set; }
    public decimal Perimeter { get; set; }
    public decimal CostPerSquareFoot { get; set; }
    public decimal PricePerSquareFoot { get; set; }
}

/// <summary>
/// One alert. Every text field except ElevationId defaults to an empty string.
/// </summary>
[BsonIgnoreExtraElements]
public class JobReportAlert
{
    public string ElevationId { get; set; }
    public string Code { get; set; } = "";
    public string Severity { get; set; } = "";
    public string Message { get; set; } = "";
    public string Resolution { get; set; } = "";
}

/// <summary>
/// The canonical shape of a report's payload: everything the report holds
/// <i>except</i> its identity envelope (_id, DatasetId, VendorId,
/// SchemaVersion, token, timestamps).
/// </summary>
public static class JobReportContent
{
    // Every non-empty JSON array whose items are all objects is written as an
    // object keyed by position ("#0", "#1", ...). On the way in, a non-empty
    // object whose keys all carry the prefix is turned back into an array; its
    // positions must be exactly 0..n-1, otherwise reading fails.
    private static readonly JsonSerializer Serializer = JsonSerializer.Create();

    /// <summary>
    /// Prefix of the position keys. The suffix is the item's zero-based index in decimal.
    /// </summary>
    private const string PositionKeyPrefix = "#";

    /// <summary>
    /// The payload-only shape shared by ToJson, FromJson and ToBson, so none of these conversions
    /// writes or reads an envelope field.
    /// </summary>
    private sealed class Content
    {
        public string ReasonCode { get; set; }
        public JobDetails Details { get; set; }
        public JobReportTotals Totals { get; set; }
        public JobReportMarkup Markup { get; set; }
        public JobExport Export { get; set; }
        public List<JobReportAlert> Alerts { get; set; }
    }

    /// <summary>
    /// Copies references only, so the returned Content and the report share their Details, Export
    /// and other objects.
    /// </summary>
    private static Content ContentOf(JobReport report) => new()
    {
        ReasonCode = report.ReasonCode,
        Details = report.Details,
        Totals = report.Totals,
        Markup = report.Markup,
        Export = report.Export,
        Alerts = report.Alerts
    };

    /// <summary>
    /// Serializes the payload, then rewrites it. For example, Alerts holding two alerts becomes
    /// "Alerts": {"#0": {...}, "#1": {...}}. The cast holds because the serialized Content is an
    /// object, and an object always rebuilds as an object.
    /// </summary>
    public static JObject ToJson(JobReport report)
    {
        if (report == null)
            throw new ArgumentNullException(nameof(report));

        return (JObject) KeyListsByPosition(JObject.FromObject(ContentOf(report), Serializer));
    }

    /// <summary>
    /// Reverses ToJson: position-keyed objects become arrays before binding, so a FormatException
    /// from a bad position reaches the caller. A null binding result gives empty content. The
    /// returned report has no Id, DatasetId, VendorId or token, and its SchemaVersion is 0.
    /// </summary>
    public static JobReport FromJson(JToken json)
    {
        if (json == null)
            throw new ArgumentNullException(nameof(json));

        var content = ListsFromPositionKeys(json).ToObject<Content>(Serializer) ?? new Content();

        return new JobReport
        {
            ReasonCode = content.ReasonCode,
            Details = content.Details ?? new JobDetails(),
            Totals = content.Totals,
            Markup = content.Markup,
            Export = content.Export ?? new JobExport(),
            Alerts = content.Alerts ?? []
        };
    }

    /// <summary>
    /// The same canonical content as a BsonDocument.
    /// </summary>
    public static BsonDocument ToBson(JobReport report)
    {
        if (report == null)
            throw new ArgumentNullException(nameof(report));

        // Uses the driver's default serialization of Content with no position keying, so lists
        // stay BSON arrays.
        return ContentOf(report).ToBsonDocument();
    }

    /// <summary>
    /// Walks the tree recursively. A non-empty array of only objects becomes an object keyed #0 to
    /// #n-1, and each item is rewritten too. Empty arrays, arrays of values and mixed arrays are
    /// copied unchanged, and so are any objects nested inside them.
    /// </summary>
    private static JToken KeyListsByPosition(JToken token)
    {
        switch (token)
        {
            case JObject obj:
                var rebuilt = new JObject();
                foreach (var property in obj.Properties())
                    rebuilt.Add(property.Name, KeyListsByPosition(property.Value));
                return rebuilt;

            case JArray arr when arr.Count > 0
                && arr.All(item => item is JObject):
                var positional = new JObject();
                for (var index = 0; index < arr.Count; index++)
                    positional.Add(PositionKeyPrefix + index, KeyListsByPosition(arr[index]));
                return positional;

            default:
                return token.DeepClone();
        }
    }

    private static JToken ListsFromPositionKeys(JToken token)
    {
        // Non-objects, arrays included, are copied as they are. This matches ToJson, which re-keys
        // nothing inside an array it leaves in place.
        if (token is not JObject obj)
            return token.DeepClone();

        var properties = obj.Properties().ToList();

        // An empty object, or one with any key lacking the prefix, is an
        // ordinary object and is rebuilt as such.
        if (properties.Count == 0 || !properties.All(property => property.Name.StartsWith(
            PositionKeyPrefix, StringComparison.Ordinal)))
        {
            var rebuilt = new JObject();
            foreach (var property in properties)
                rebuilt.Add(property.Name, ListsFromPositionKeys(property.Value));
            return rebuilt;
        }

        // Order by numeric position, and require the 0..n-1 set to be complete
        // and duplicate-free.
        var items = new SortedDictionary<int, JToken>();
        // Each key must map to a distinct position below the key count, so n keys fill exactly 0
        // to n-1. For example, keys #1 and #0 give a two-item array in the order #0, #1, while #0
        // and #2 fail because 2 is not below 2.
        foreach (var property in properties)
        {
            var position = PositionOf(property.Name, properties.Count);
            if (position == null || items.ContainsKey(position.Value))
                throw new FormatException($"List position '{property.Name}' is not one of " +
                    $"#0 to #{properties.Count - 1}, or appears twice.");

            items.Add(position.Value, ListsFromPositionKeys(property.Value));
        }

        // The sorted dictionary yields items in ascending position, whatever the key order in the
        // input.
        return new JArray(items.Values);
    }

    // The position a prefixed key names, or null when it is not a valid one.
    private static int? PositionOf(string key, int count)
    {
        // The key without its prefix. A bare # leaves an empty suffix, which fails to parse.
        var suffix = key[PositionKeyPrefix.Length..];
        // NumberStyles.None accepts digits only, with no sign or whitespace. A value too large for
        // int also fails, giving null.
        if (!int.TryParse(suffix, NumberStyles.None, CultureInfo.InvariantCulture, out var position))
            return null;

        // 0..n-1, and no non-canonical spellings (+3, 03) that would make the
        // key round-trip to a different name than it was read from.
        return position < count && suffix == position.ToString(CultureInfo.InvariantCulture)
            ? position
            : null;
    }
}
