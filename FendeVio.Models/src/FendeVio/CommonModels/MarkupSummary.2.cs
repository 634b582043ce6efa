/*
 * Holds a job quote's pricing breakdown and header details: material and labor totals with
 * user-entered counterparts, surcharges, markup and tax rates, per-category override flags,
 * adjustment lines, contact and note text, and area metrics. Values are stored exactly as set, and
 * no total is computed from the others here. DeepCopy is the only behavior: it clones the values
 * and rebuilds both collections, so a copy can be edited without affecting the source. Stored
 * fields this class lacks are ignored when reading.
 */
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using FendeVio.Models;
using FendeVio.Models.SimpleTypes;

namespace FendeVio.CommonModels;

[BsonIgnoreExtraElements]
public class MarkupSummary
{
    public string Title { get; set; }

    /// <summary>
    /// Starts as an empty list; DeepCopy enumerates it without a null check, so it must not be null
    /// when copying.
    /// </summary>
    public IEnumerable<MiscellaneousCharge> MiscellaneousCharges { get; set; } = new List<MiscellaneousCharge>();

    public decimal StockMaterialTotal { get; set; }

    /// <summary>
    /// Stock, door and misc material totals each come as a plain value and a User-prefixed value;
    /// both are kept, and this model does not choose between them.
    /// </summary>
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

    #region job summments

    /// <summary>
    /// The surcharge amounts sit apart from their rates below; nothing here keeps an amount in step
    /// with its rate.
    /// </summary>
    public decimal MetalSurcharge { get; set; }

    public decimal GlassSurcharge { get; set; }

    public decimal JobGrandTotal { get; set; }

    #endregion

    #region markup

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
    /// Rates are plain decimals, and this model neither scales nor checks them.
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
    /// Override check box flags, one per category; they are stored next to the values, but nothing
    /// here applies them.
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
    /// Each material markup rate has its own overridden flag, and the flag and the rate are set
    /// independently.
    /// </summary>
    public bool IsStockMarkupRateOverridden { get; set; }

    public bool IsEntrancesMarkupRateOverridden { get; set; }

    public bool IsMiscMarkupRateOverridden { get; set; }

    public decimal FabricationMarkupRate { get; set; }

    public decimal InstallationMarkupRate { get; set; }

    public decimal GlazingMarkupRate { get; set; }

    public decimal MiscLaborMarkupRate { get; set; }

    /// <summary>
    /// The labor markup rates follow the same pattern, with one overridden flag per rate.
    /// </summary>
    public bool IsFabricationMarkupRateOverridden { get; set; }

    public bool IsInstallationMarkupRateOverridden { get; set; }

    public bool IsGlazingMarkupRateOverridden { get; set; }

    public bool IsMiscLaborMarkupRateOverridden { get; set; }
    
    /// <summary>
    /// Starts empty; DeepCopy accepts null here and drops null entries, so a copy always has a
    /// non-null list.
    /// </summary>
    public List<MarkupAdjustmentLine> AdjustmentLines { get; set; } = new();

    #endregion

    #region job details

    /// <summary>
    /// Job dates are nullable, so an unset date stays null instead of taking a default date.
    /// </summary>
    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? BidDate { get; set; }

    public DateTime? ValidUntil { get; set; }

    public DateTime? PaymentDueBy { get; set; }

    /// <summary>
    /// QuoteNumber and QuoteString are stored separately and are not kept in sync here.
    /// </summary>
    public int QuoteNumber { get; set; }

    public string QuoteString { get; set; }

    public string CompanyName { get; set; }

    public string EstimatorName { get; set; }

    /// <summary>
    /// Address is the single-field form; the obsolete parts below are left out of stored documents
    /// while they are null.
    /// </summary>
    public string Address { get; set; }

    /// <summary>One-shot decoder input only — see <c>Job.EndInit</c>.</summary>
    [BsonIgnoreIfNull]
    [Obsolete("Use Address. Kept for one-shot migration via Job.EndInit().")]
    public string? Address1 { get; set; }

    /// <summary>One-shot decoder input only — see <c>Job.EndInit</c>.</summary>
    [BsonIgnoreIfNull]
    [Obsolete("Use Address. Kept for one-shot migration via Job.EndInit().")]
    public string? Address2 { get; set; }

    /// <summary>One-shot decoder input only — see <c>Job.EndInit</c>.</summary>
    [BsonIgnoreIfNull]
    [Obsolete("Use Address. Kept for one-shot migration via Job.EndInit().")]
    public string? City { get; set; }

    public string Phone { get; set; }

    public string EstimatorEmail { get; set; }

    public string ContractorCompanyName { get; set; }

    public string ContractorName { get; set; }

    /// <summary>
    /// ContractorAddress is the single-field form, with the same null-omitted obsolete parts below
    /// it.
    /// </summary>
    public string ContractorAddress { get; set; }

    /// <summary>One-shot decoder input only — see <c>Job.EndInit</c>.</summary>
    [BsonIgnoreIfNull]
    [Obsolete("Use ContractorAddress. Kept for one-shot migration via Job.EndInit().")]
    public string? ContractorAddress1 { get; set; }

    /// <summary>One-shot decoder input only — see <c>Job.EndInit</c>.</summary>
    [BsonIgnoreIfNull]
    [Obsolete("Use ContractorAddress. Kept for one-shot migration via Job.EndInit().")]
    public string? ContractorAddress2 { get; set; }

    /// <summary>One-shot decoder input only — see <c>Job.EndInit</c>.</summary>
    [BsonIgnoreIfNull]
    [Obsolete("Use ContractorAddress. Kept for one-shot migration via Job.EndInit().")]
    public string? ContractorCity { get; set; }

    public string ContractorPhone { get; set; }

    public string ContractorEmail { get; set; }

    /// <summary>
    /// Contact sources are stored by enum name and omitted from the document when null.
    /// </summary>
    [BsonRepresentation(MongoDB.Bson.BsonType.String)]
    [BsonIgnoreIfNull]
    public MarkupContactSource? EstimatorSource { get; set; }

    [BsonRepresentation(MongoDB.Bson.BsonType.String)]
    [BsonIgnoreIfNull]
    public MarkupContactSource? ContractorSource { get; set; }
    
    #endregion

    #region job notes   

    /// <summary>
    /// The note fields are nullable strings, so unset text stays null rather than empty.
    /// </summary>
    public string? SectionsBid { get; set; }

    public string? Notes { get; set; }

    public string? Exclusions { get; set; }

    #endregion

    #region other

    /// <summary>
    /// The area and perimeter figures are stored as given; no price or cost per square foot is
    /// derived from them here.
    /// </summary>
    public decimal PricePerSquareFoot { get; set; }

    public decimal Area { get; set; }

    public decimal CostPerSquareFoot { get; set; }

    public decimal Perimeter { get; set; }

    /// <summary>
    /// These nullable flags keep an unset choice apart from an explicit false.
    /// </summary>
    public bool? IncludeAreaMetrics { get; set; }

    public bool? IncludeMarkupAndSurchargeTotals { get; set; }

    public bool? MarkupIsTaxed { get; set; }

    public bool? SurchargesAreMarkedUp { get; set; }

    #endregion

    #region model members

    /// <summary>
    /// Creates a deep copy of this <see cref="MarkupSummary"/> instance. 
    /// This is needed because the class contains a collection of
    /// <see cref="MiscellaneousCharge"/> objects, which must be copied individually
    /// to ensure that the new instance does not share references with the original.
    /// Otherwise, changes to the copied object could inadvertently affect the original.
    /// </summary>
    /// <returns>
    /// A new <see cref="MarkupSummary"/> containing independent copies of all values and collections.
    /// </returns>
    public MarkupSummary DeepCopy()
    {
        // MemberwiseClone copies every value and string field but shares both list references,
        // which the steps below replace.
        var copy = (MarkupSummary)this.MemberwiseClone();

        // Deep copy the collection as well
        var newMiscCharges = new List<MiscellaneousCharge>();
        // Each charge is copied through its own DeepCopy, so the copy's list holds new charge
        // objects.
        foreach (var miscCharge in this.MiscellaneousCharges)
        {
            newMiscCharges.Add(miscCharge.DeepCopy());
        }
        // The copy always receives a List, even if the source held another kind of IEnumerable.
        copy.MiscellaneousCharges = newMiscCharges;

        var newAdjustments = new List<MarkupAdjustmentLine>();
        // A null source list gives the copy an empty list, and null lines are skipped; for
        // example, [A, null, B] copies to [A', B'].
        if (this.AdjustmentLines != null)
        {
            foreach (var line in AdjustmentLines)
            {
                if (line != null) newAdjustments.Add(line.DeepCopy());
            }
        }
        copy.AdjustmentLines = newAdjustments;

        return copy;
    }

    #endregion
}
