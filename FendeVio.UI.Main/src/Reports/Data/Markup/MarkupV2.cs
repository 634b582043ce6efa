using FendeVio.CommonModels;

namespace FendeVio.Reports.Data.Markup;

/// <summary>Sheet row kinds.</summary>
public static class MarkupSheetKind
{
    /// <summary>
    /// Row kinds are compared as plain strings, so any change to one of these values must also be
    /// made wherever that text is matched.
    /// </summary>
    public const string Section      = "Section";
    public const string Columns      = "Columns";
    public const string Line         = "Line";
    public const string Adjustment   = "Adjustment";
    public const string Subtotal     = "Subtotal";
    public const string Total        = "Total";
    public const string Grand        = "Grand";
    public const string Metric       = "Metric";
    public const string Note         = "Note";
    public const string Spacer       = "Spacer";
}

/// <summary>
/// Pluggable markup calculator interface.
/// </summary>
public interface IMarkupCalculator
{
    /// <summary>
    /// Pricing is reached through this interface, so a different markup calculator can be swapped
    /// in without changing its callers.
    /// </summary>
    MarkupCalculationResult Calculate(MarkupSummary summary, MarkupInputs baseCosts);

    /// <summary>
    /// Computes the per-row $ amount for an adjustment category.
    /// </summary>
    decimal AdjustmentLineTotal(MarkupSummary summary, MarkupAdjustmentCategory category, decimal amount);

    /// <summary>
    /// Sums the miscellaneous charges for the given price.
    /// </summary>
    decimal MiscellaneousChargeTotal(MarkupSummary summary, decimal price);
}
