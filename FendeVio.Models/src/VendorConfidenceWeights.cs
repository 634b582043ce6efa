namespace FendeVio.Models;

/// <summary>
/// Default weights, thresholds, and staleness windows for vendor confidence scoring.
/// </summary>
public static class VendorConfidenceWeights
{
    /// <summary>A part whose price was set more than a year ago is stale and does not count as Fresh.</summary>
    public const int StaleAfterMonths = 12;

    /// <summary>
    /// Months within which a part's price counts as fresh.
    /// </summary>
    public const int FreshPriceMonths = 12;

    /// <summary>
    /// A grade with confidence below this is provisional.
    /// </summary>
    public const double ProvisionalConfidenceBelow = 0.7;

    /// <summary>
    /// Share of the quotable parts that may be quote-only before quote-only parts count against
    /// pricing coverage.
    /// </summary>
    public const double QuoteOnlyReviewShare = 0.3;

    /// <summary>Category weights by code. Must sum to 1.0.</summary>
    public static readonly IReadOnlyDictionary<VendorConfidenceCategory, double> CategoryWeights =
        new Dictionary<VendorConfidenceCategory, double>
        {
            [VendorConfidenceCategory.Relationship] = 0.30,
            [VendorConfidenceCategory.Pricing] = 0.20,
            [VendorConfidenceCategory.Completeness] = 0.50,
        };

    /// <summary>
    /// Weight <b>within</b> each criterion's category. They are expressed as weights-within-category
    /// rather than as global weights so that changing how many criteria a category has does not
    /// implicitly re-weight the others. The weights of each category must sum to 1.0.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, double> CriterionWeights =
        new Dictionary<string, double>
        {
            ["A1"] = 0.50,
            ["A2"] = 0.25,
            ["A3"] = 0.25,

            ["B1"] = 6.0 / 11.0,
            ["B2"] = 5.0 / 11.0,

            ["C1"] = 1.0 / 6.0,
            ["C2"] = 1.0 / 6.0,
            ["C3"] = 1.0 / 6.0,
            ["C4"] = 1.0 / 6.0,
            ["C5"] = 1.0 / 6.0,
            ["C6"] = 1.0 / 6.0,
        };

    /// <summary>
    /// Checked from the highest threshold down; the first band whose Percent the value meets gives
    /// the score. For example, 72% meets 70 and scores 7.5, while anything under 10% matches no
    /// band.
    /// </summary>
    public static readonly IReadOnlyList<(double Percent, double Score)> PercentBands =
    [
        (95, 10),
        (70, 7.5),
        (40, 5),
        (10, 2.5),
    ];
}
