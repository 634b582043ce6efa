/*
 * Carries one flat row of job totals, contact details and options for the job report. Almost every
 * property is init-only, so the row is filled once through an object initializer. The "Job Calcs"
 * group is the exception, since it can also be set afterwards. Nothing here computes a value:
 * every rate, amount, subtotal and tax is stored exactly as supplied.
 */
namespace FendeVio.Reports.Data;

public class JobReportDataItem
{
    /// <summary>
    /// Empty constructor: all values arrive through init accessors. Decimals not given stay 0, and
    /// nullable strings and dates stay null.
    /// </summary>
    public JobReportDataItem() { }

    // Row Level
    public string? JobName { get; init; }
    public string? JobFinishName { get; init; }

    // Material Costs
    public decimal StockMaterialCost { get; init; }
    /// <summary>
    /// Each surcharge, markup and tax is stored as its own amount, and for framing, glass, labor
    /// and misc charges also as a rate. Nothing here derives one from the other, so the builder of
    /// the row must supply them consistently.
    /// </summary>
    public decimal StockSurcharge { get; init; }
    public decimal StockMarkup { get; init; }
    public decimal EntranceMaterialCost { get; init; }
    public decimal EntranceSurcharge { get; init; }
    public decimal EntrancesMarkup { get; init; }
    public decimal MiscMaterialCost { get; init; }
    public decimal MiscMaterialSurcharge { get; init; }
    public decimal MiscMaterialMarkup { get; init; }
    /// <summary>
    /// Stored as supplied; this class does not sum the stock, entrance and misc material fields
    /// into it.
    /// </summary>
    public decimal AllFramingMaterial { get; init; }

    // Framing
    public decimal FramingSurchargeRate { get; init; }
    public decimal FramingSurcharge { get; init; }
    public decimal FramingMarkupRate { get; init; }
    public decimal FramingMarkup { get; init; }

    // Glass Materials
    public decimal GlassMaterialCost { get; init; }
    public decimal GlassSurchargeRate { get; init; }
    public decimal GlassSurcharge { get; init; }
    public decimal GlassMarkupRate { get; init; }
    public decimal GlassMarkup { get; init; }

    // Material Subtotals and Tax
    public decimal MaterialTaxRate { get; init; }
    public decimal MaterialTax { get; init; }

    // Labor Costs
    public decimal Fabrication { get; init; }
    public decimal Installation { get; init; }
    public decimal Glazing { get; init; }
    public decimal MiscLabor { get; init; }

    // Labor Markups
    public decimal FabricationMarkup { get; init; }
    public decimal InstallationMarkup { get; init; }
    public decimal GlazingMarkup { get; init; }
    public decimal MiscLaborMarkup { get; init; }
    /// <summary>
    /// Supplied directly rather than summed from the four labor lines above.
    /// </summary>
    public decimal AllLabor { get; init; }

    // Labor Miscellaneous
    public decimal LaborMarkupRate { get; init; }
    public decimal LaborMarkup { get; init; }
    public decimal LaborTaxRate { get; init; }
    public decimal LaborTax { get; init; }

    // Misc Charges
    public decimal MiscChargesCost { get; init; }
    public decimal MiscChargesMarkupRate { get; init; }
    public decimal MiscChargesMarkup { get; init; }
    public decimal MiscChargesTaxRate { get; init; }
    public decimal MiscChargesTax { get; init; }

    // Job / Company
    public string? VendorName { get; init; }
    public string? JobNotes { get; init; }
    public string? JobStatus { get; init; }
    public string? CompanyName { get; init; }
    public string? EstimatorName { get; init; }
    public string? Address { get; init; }
    public string? EstimatorEmail { get; init; }
    public string? Phone { get; init; }

    // Customer
    public string? CustomerCompanyName { get; init; }
    public string? CustomerName { get; init; }
    public string? CustomerAddress { get; init; }
    public string? CustomerEmail { get; init; }
    public string? CustomerPhone { get; init; }

    // Job Metrics
    public DateTime? BidDate { get; init; }
    public DateTime? WorkStartDate { get; init; }
    public DateTime? WorkEndDate { get; init; }

    // Miscellaneous
    public string? QuoteString { get; init; }
    public DateTime? ValidUntil { get; init; }
    public DateTime? PaymentDueBy { get; init; }
    public string? SectionsBid { get; init; }
    public string? Exclusions { get; init; }
    public string? Notes { get; init; }

    // Options
    public bool MarkupIsTaxed { get; init; }
    public bool SurchargesAreMarkedUp { get; init; }

    // Job Calcs
    public decimal PricePerSquareFoot { get; set; }
    public decimal Area { get; set; }
    public decimal CostPerSquareFoot { get; set; }
    public decimal Perimeter { get; set; }
    public bool? IncludeAreaMetrics { get; set; } // Null means blank in Telerik
    public bool? IncludeMarkupAndSurchargeTotals { get; set; } // Null means blank in Telerik
}
