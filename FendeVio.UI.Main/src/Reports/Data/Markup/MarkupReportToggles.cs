using FendeVio.CommonModels;

namespace FendeVio.Reports.Data.Markup;

/// <summary>
/// The two per-report markup toggles: "Do not mark up surcharge" and "Do not
/// tax the total markup amount".
/// </summary>
public static class MarkupReportToggles
{
    /// <summary>
    /// Overlays whichever of the toggles is present onto the summary.
    /// </summary>
    /// <remarks>
    /// <paramref name="doNotMarkupSurchargeAmount"/> maps to
    /// <see cref="MarkupSummary.SurchargesAreMarkedUp"/>;
    /// <paramref name="doNotTaxMarkupAmount"/> to
    /// <see cref="MarkupSummary.MarkupIsTaxed"/>. A toggle that is on sets the
    /// flag to false; one that is off clears it back to its default.
    /// </remarks>
    public static void Apply(
        MarkupSummary summary,
        bool? doNotTaxMarkupAmount,
        bool? doNotMarkupSurchargeAmount
    )
    {
        // A null summary is rejected before either toggle is read.
        if (summary is null)
        {
            throw new ArgumentNullException(nameof(summary));
        }

        // A null toggle leaves the flag as it stands, so a report can set one switch without
        // touching the other.
        if (doNotTaxMarkupAmount is not null)
        {
            // Off resets to null, not true, so the calculator's default decides again.
            summary.MarkupIsTaxed = doNotTaxMarkupAmount.Value ? false : null;
        }

        if (doNotMarkupSurchargeAmount is not null)
        {
            summary.SurchargesAreMarkedUp = doNotMarkupSurchargeAmount.Value ? false : null;
        }
    }
}
