/*
 * Carries a bid's pricing summary, meaning material, labor, surcharge, markup and tax amounts with
 * their rates, together with override flags, dates, quote and contact details, and display
 * options. Nothing in this class computes one value from another. Amounts and rates are stored
 * side by side, and code that changes a rate must also set the dependent amounts. DeepCopy
 * produces an independent instance whose two lists, miscellaneous charges and adjustment lines,
 * are rebuilt element by element, so edits to a copy's lists never reach the source.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.CommonModels;

/// <summary>
/// Stored documents that have fields not declared here still load, and those extra fields are
/// dropped on read.
/// </summary>
[BsonIgnoreExtraElements]
public class MarkupSummary
{
    /// <summary>
    /// Typed as IEnumerable but defaults to a List. DeepCopy enumerates it without a null check, so
    /// it must not be null when DeepCopy is called.
    /// </summary>
    public IEnumerable<Models.MiscellaneousCharge> MiscellaneousCharges { get; set; } = new List<Models.MiscellaneousCharge>();

    /// <summary>
    /// Repeatable freeform "Other Adjustments" lines. Empty list = no adjustments.
    /// </summary>
    public List<MarkupAdjustmentLine> AdjustmentLines { get; set; } = new();

    public string? Title { get; set; }
    /// <summary>
    /// Most amounts come in pairs with a User-prefixed twin. This class stores both and applies
    /// neither over the other.
    /// </summary>
    public decimal StockMaterialTotal { get; set; }
    public decimal UserStockMaterialTotal { get; set; }
    public decimal DoorMaterialTotal { get; set; }
    public decimal UserDoorMaterialTotal { get; set; }
    public decimal MiscMaterialTotal { get; set; }
    public decimal UserMiscMaterialTotal { get; set; }
    public decimal GlassMaterial { get; set; }
    public decimal UserGlassMaterial { get; set; }
    public decimal MaterialSubtotal { get; set; }
    public decimal TotalMaterial { get; set; }
    public decimal TotalMetal { get; set; }

    /// <summary>
    /// Metal surcharge amount, priced at the configured metal surcharge rate.
    /// </summary>
    public decimal MetalSurcharge { get; set; }

    /// <summary>
    /// Glass surcharge amount, priced at the configured glass surcharge rate.
    /// </summary>
    public decimal GlassSurcharge { get; set; }

    /// <summary>
    /// Grand total and markup amounts are plain stored values, so changing a rate below does not
    /// update them here.
    /// </summary>
    public decimal JobGrandTotal { get; set; }
    public decimal MetalAndMiscMarkup { get; set; }
    public decimal MetalMiscMarkupTaxTotal { get; set; }
    public decimal GlassMarkup { get; set; }
    public decimal GlassMarkupTaxTotal { get; set; }
    public decimal OutsideCosts { get; set; }
    public decimal OutsideMarkup { get; set; }
    public decimal TotalLabor { get; set; }
    public decimal JobLabor { get; set; }
    public decimal LaborMarkup { get; set; }
    public decimal MarkupSubtotal { get; set; }
    public decimal MaterialTax { get; set; }
    public decimal UserMaterialTax { get; set; }
    public decimal LaborTax { get; set; }
    public decimal OutsideTax { get; set; }
    public decimal TotalOutsideCosts { get; set; }
    public decimal Fabrication { get; set; }
    public decimal UserFabrication { get; set; }
    public decimal Installation { get; set; }
    public decimal UserInstallation { get; set; }
    public decimal Glazing { get; set; }
    public decimal UserGlazing { get; set; }
    public decimal MiscLabor { get; set; }
    public decimal UserMiscLabor { get; set; }
    public decimal LaborSubtotal { get; set; }
    /// <summary>
    /// Tax, surcharge and markup rates are kept next to the amounts they relate to. The unit and
    /// scale are not fixed by this class.
    /// </summary>
    public decimal MaterialTaxRate { get; set; }
    public decimal OutsideCostsTaxRate { get; set; }
    public decimal LaborTaxRate { get; set; }
    public decimal SurchargeTaxRate { get; set; }
    public decimal MetalSurchargeRate { get; set; }
    public decimal GlassSurchargeRate { get; set; }
    public decimal MetalAndMiscMarkupRate { get; set; }
    public decimal GlassMarkupRate { get; set; }
    public decimal OutsideCostsMarkupRate { get; set; }
    public decimal LaborMarkupRate { get; set; }
    /// <summary>
    /// Persisted UI checkbox states, one per material or labor bucket. They are independent
    /// booleans with no cross-check.
    /// </summary>
    public bool IsEntrancesOverrideCheckBoxChecked { get; set; }
    public bool IsStockLengthsOverrideCheckBoxChecked { get; set; }
    public bool IsGlazingOverrideCheckBoxChecked { get; set; }
    public bool IsMiscOverrideCheckBoxChecked { get; set; }
    public bool IsFabricationOverrideCheckBoxChecked { get; set; }
    public bool IsInstallationOverrideCheckBoxChecked { get; set; }
    public bool IsMiscLaborOverrideCheckBoxChecked { get; set; }
    public bool IsGlassOverrideCheckBoxChecked { get; set; }
    public decimal StockMarkupRate { get; set; }
    public decimal EntrancesMarkupRate { get; set; }
    public decimal MiscMarkupRate { get; set; }
    /// <summary>
    /// Per-bucket overridden flags for the stock, entrances and misc markup rates. The next block
    /// repeats the same pattern for labor markup rates.
    /// </summary>
    public bool IsStockMarkupRateOverridden { get; set; }
    public bool IsEntrancesMarkupRateOverridden { get; set; }
    public bool IsMiscMarkupRateOverridden { get; set; }
    public decimal FabricationMarkupRate { get; set; }
    public decimal InstallationMarkupRate { get; set; }
    public decimal GlazingMarkupRate { get; set; }
    public decimal MiscLaborMarkupRate { get; set; }
    public bool IsFabricationMarkupRateOverridden { get; set; }
    public bool IsInstallationMarkupRateOverridden { get; set; }
    public bool IsGlazingMarkupRateOverridden { get; set; }
    public bool IsMiscLaborMarkupRateOverridden { get; set; }

    /// <summary>
    /// Bid-level dates.
    /// </summary>
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// A null date means it was never set, and no default is applied.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public DateTime? BidDate { get; set; }
    public DateTime? ValidUntil { get; set; }
    public DateTime? PaymentDueBy { get; set; }

    // Quote / customer information
    public int QuoteNumber { get; set; }
    /// <summary>
    /// QuoteString is stored separately from the integer QuoteNumber, and nothing here keeps the
    /// two in step.
    /// </summary>
    public string? QuoteString { get; set; }
    public string? CompanyName { get; set; }
    public string? EstimatorName { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? EstimatorEmail { get; set; }

    // Contractor / entity-specific information
    public string? ContractorCompanyName { get; set; }
    public string? ContractorName { get; set; }
    public string? ContractorAddress { get; set; }
    public string? ContractorPhone { get; set; }
    public string? ContractorEmail { get; set; }

    // Legacy split address / contractor address fields, kept for one-shot migration into the
    // single-line fields above (see Job.EndInit).
    [Obsolete("Use Address. Kept for one-shot migration via Job.EndInit().")]
    [BsonIgnoreIfNull]
    public string? Address1 { get; set; }
    /// <summary>
    /// Because of BsonIgnoreIfNull, once this field is null it is left out of the stored document.
    /// The Obsolete attribute makes any use of it raise a compiler warning.
    /// </summary>
    [Obsolete("Use Address. Kept for one-shot migration via Job.EndInit().")]
    [BsonIgnoreIfNull]
    public string? Address2 { get; set; }
    [Obsolete("Use Address. Kept for one-shot migration via Job.EndInit().")]
    [BsonIgnoreIfNull]
    public string? City { get; set; }
    /// <summary>
    /// Same pattern as the Address legacy fields, for the contractor address.
    /// </summary>
    [Obsolete("Use ContractorAddress. Kept for one-shot migration via Job.EndInit().")]
    [BsonIgnoreIfNull]
    public string? ContractorAddress1 { get; set; }
    [Obsolete("Use ContractorAddress. Kept for one-shot migration via Job.EndInit().")]
    [BsonIgnoreIfNull]
    public string? ContractorAddress2 { get; set; }
    [Obsolete("Use ContractorAddress. Kept for one-shot migration via Job.EndInit().")]
    [BsonIgnoreIfNull]
    public string? ContractorCity { get; set; }

    /// <summary>
    /// Records where the Estimator fields above were populated from.
    /// </summary>
    [BsonRepresentation(BsonType.String)]
    [BsonIgnoreIfNull]
    public MarkupContactSource? EstimatorSource { get; set; }

    /// <summary>
    /// Companion field for the Contractor (recipient) fields above.
    /// </summary>
    [BsonRepresentation(BsonType.String)]
    [BsonIgnoreIfNull]
    public MarkupContactSource? ContractorSource { get; set; }

    /// <summary>
    /// Free text with no format enforced here.
    /// </summary>
    public string? SectionsBid { get; set; }

    public string? Notes { get; set; }
    public string? Exclusions { get; set; }
    public decimal PricePerSquareFoot { get; set; }
    public decimal Area { get; set; }
    public decimal CostPerSquareFoot { get; set; }
    public decimal Perimeter { get; set; }
    /// <summary>
    /// Three-state flags where null is distinct from false. No default is substituted when the
    /// value is absent.
    /// </summary>
    public bool? IncludeAreaMetrics { get; set; }
    public bool? IncludeMarkupAndSurchargeTotals { get; set; }
    public bool? MarkupIsTaxed { get; set; }
    public bool? SurchargesAreMarkedUp { get; set; }

    /// <summary>
    /// Create a fully independent deep-copy of this summary, including the
    /// nested MiscellaneousCharges and AdjustmentLines lists.
    /// </summary>
    public MarkupSummary DeepCopy()
    {
        // MemberwiseClone copies every scalar, string and date field. It also copies both list
        // references, so the copy still shares those lists with the source until they are replaced
        // below.
        var copy = (MarkupSummary)MemberwiseClone();

        // Deep-copy mutable collection
        var miscCopy = new List<Models.MiscellaneousCharge>();
        // Each charge is copied through its own DeepCopy, so the new list holds no element shared
        // with the source.
        foreach (var misc in MiscellaneousCharges)
        {
            miscCopy.Add(misc.DeepCopy());
        }
        // The copy always gets a List, whatever concrete collection the source held.
        copy.MiscellaneousCharges = miscCopy;

        var adjCopy = new List<MarkupAdjustmentLine>();
        // A null AdjustmentLines gives an empty list, and null entries are skipped. For example,
        // lines [a, null, b] become copies [a', b'], one fewer than the source.
        if (AdjustmentLines != null)
        {
            foreach (var line in AdjustmentLines)
            {
                if (line != null) adjCopy.Add(line.DeepCopy());
            }
        }
        copy.AdjustmentLines = adjCopy;

        return copy;
    }
}
