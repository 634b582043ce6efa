using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;

namespace FendeVio.Models;

/// <summary>
/// One vendor's persisted assessment (rubric v0.5) — one row per Vendors.Id.
/// </summary>
[BsonIgnoreExtraElements]
public class VendorConfidenceRecord
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string? VendorId { get; set; }

    /// <summary>
    /// Compared with the version a save request read; 0 pairs with a client that opened an empty
    /// record.
    /// </summary>
    public int Version { get; set; }
    public string RubricVersion { get; set; } = "0.5";

    /// <summary>Keyed by criterion id, case-sensitive. Absent = selected but unsaved.</summary>
    [BsonDictionaryOptions(DictionaryRepresentation.Document)]
    public Dictionary<string, CriterionScore> Scores { get; set; } = new();

    public DateTime? LastModified { get; set; }
    public string? LastModifiedBy { get; set; }
}

/// <summary>One scored criterion inside a record.</summary>
public class CriterionScore
{
    /// <summary>
    /// Non-nullable; absence is expressed by a missing dictionary entry, not a null value.
    /// </summary>
    public double Value { get; set; }
    public string? Note { get; set; }
    public string? AssessedBy { get; set; }
    /// <summary>
    /// Null means undated and is always treated as stale.
    /// </summary>
    public DateTime? AssessedOn { get; set; }
}

/// <summary>Calculator output — category values, composite, label, and confidence.</summary>
public class VendorConfidenceResult
{
    public List<CategoryResult> Categories { get; set; } = new();
    public List<CriterionResult> Criteria { get; set; } = new();
    public double? Composite { get; set; }
    public string Label { get; set; } = "";
    public double Confidence { get; set; }
    public bool IsProvisional { get; set; }
}

public class CategoryResult
{
    public VendorConfidenceCategory Category { get; set; }
    public string Name { get; set; } = "";
    public double Weight { get; set; }
    /// <summary>Null when no contributing criterion has a value — the category is skipped in the composite.</summary>
    public double? Value { get; set; }
}

public class CriterionResult
{
    public string Id { get; set; } = "";
    /// <summary>
    /// The score as stored, kept separately so an override can replace Value while display still
    /// shows what was entered.
    /// </summary>
    public double? StoredValue { get; set; }
    /// <summary>
    /// Null when unscored; 0 when forced by the no-list-pricing override.
    /// </summary>
    public double? Value { get; set; }
    public bool IsStale { get; set; }
    /// <summary>Set when the dependency override replaced the stored value (e.g. "No list pricing").</summary>
    public string? OverrideReason { get; set; }
}

/// <summary>Compact card payload for the Vendor Manager list panel.</summary>
public class VendorConfidenceSummary
{
    public string VendorId { get; set; } = "";
    public string VendorName { get; set; } = "";
    public double? Composite { get; set; }
    public string Label { get; set; } = "";
    public double Confidence { get; set; }
    public bool IsProvisional { get; set; }
    public DateTime? LastModified { get; set; }
    public List<CategoryResult> Categories { get; set; } = new();
}

/// <summary>Full viewer payload — the record plus its calculated result.</summary>
public class VendorConfidenceDetail
{
    public string VendorId { get; set; } = "";
    public string VendorName { get; set; } = "";
    public VendorConfidenceRecord Record { get; set; } = new();
    public VendorConfidenceResult Result { get; set; } = new();
}

/// <summary>Assessment editor save request.</summary>
public class SaveVendorConfidenceRequest
{
    /// <summary>Version the client read — 0 when it opened a synthetic empty record.</summary>
    public int Version { get; set; }
    public Dictionary<string, SaveCriterionEntry> Scores { get; set; } = new();
}

public class SaveCriterionEntry
{
    /// <summary>
    /// Compared exactly with stored values, so it should be one of the criterion's option values.
    /// </summary>
    public double Value { get; set; }
    public string? Note { get; set; }
}

/// <summary>
/// A selectable score on a criterion's dropdown — a single stated value per
/// option, never a band of equivalent values.
/// </summary>
public sealed record CriterionOption(double Value, string Text);

/// <summary>One criterion of the rubric: its category, name, description, and selectable score options.</summary>
public sealed class CriterionDefinition
{
    /// <summary>
    /// Options are stored as given; the id must exist in the criterion weight table or Weight
    /// throws.
    /// </summary>
    public CriterionDefinition(string id, VendorConfidenceCategory category, string name, string description, IReadOnlyList<CriterionOption> options)
    {
        Id = id;
        Category = category;
        Name = name;
        Description = description;
        Options = options;
    }
    public string Id { get; }
    public VendorConfidenceCategory Category { get; }
    public string Name { get; }
    /// <summary>Description of the criterion.</summary>
    public string Description { get; }
    public IReadOnlyList<CriterionOption> Options { get; }
    /// <summary>
    /// Looked up on each read; an id missing from the weight table throws KeyNotFoundException.
    /// </summary>
    public double Weight => VendorConfidenceWeights.CriterionWeights[Id];
    /// <summary>Whether <paramref name="value"/> is one of this criterion's selectable options (exact match, as the dropdown stores).</summary>
    public bool IsValidValue(double value) => Options.Any(option => option.Value == value);
}
