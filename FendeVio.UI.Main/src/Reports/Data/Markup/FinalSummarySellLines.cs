using FendeVio.CommonModels;

namespace FendeVio.Reports.Data.Markup;

/// <summary>
/// The sell totals the Final Summary report shows for each section, derived
/// from a priced <see cref="MarkupCalculationResult"/>.
/// </summary>
/// <remarks>
/// The part of the metal group's total that the three item totals do not
/// already hold, and then the material tax, are spread across the material
/// sections in proportion to their totals via <see cref="SpreadParts"/>.
/// The outside costs are folded into the misc section, and the total labor
/// is split across the four labor groups via <see cref="Allocate"/>. No
/// value is rounded.
/// </remarks>
public sealed class FinalSummarySellLines
{
    /// <summary>Stock material, surcharge, and markup, with its share of the metal group and the material tax.</summary>
    public decimal Stock { get; init; }

    /// <summary>Entrance material, surcharge, and markup, with its share of the metal group and the material tax.</summary>
    public decimal Entrance { get; init; }

    /// <summary>
    /// Miscellaneous material (with its surcharge and markup), its share of
    /// the metal group and the material tax, and the outside costs.
    /// </summary>
    public decimal Misc { get; init; }

    /// <summary>Glass material, surcharge, and markup, with its share of the material tax.</summary>
    public decimal Glass { get; init; }

    /// <summary>The total labor.</summary>
    public decimal Labor { get; init; }

    /// <summary>
    /// Fabrication's share of the total labor, in proportion to fabrication
    /// plus its markup.
    /// </summary>
    public decimal Fabrication { get; init; }

    /// <summary>
    /// Installation's share of the total labor, in proportion to installation
    /// plus its markup.
    /// </summary>
    public decimal Installation { get; init; }

    /// <summary>
    /// Glazing's share of the total labor, in proportion to glazing plus its
    /// markup.
    /// </summary>
    public decimal Glazing { get; init; }

    /// <summary>
    /// Miscellaneous labor's share of the total labor, in proportion to
    /// miscellaneous labor plus its markup.
    /// </summary>
    public decimal MiscLabor { get; init; }

    /// <summary>The job's grand total: the four material sections plus labor.</summary>
    public decimal GrandTotal => Stock + Entrance + Misc + Glass + Labor;

    /// <summary>
    /// The sell lines for one priced job.
    /// </summary>
    /// <param name="calc">The job's priced <see cref="MarkupCalculationResult"/>.</param>
    public static FinalSummarySellLines From(MarkupCalculationResult calc)
    {
        // The three metal items, each with its own surcharge and markup.
        decimal stock = calc.StockMaterial + calc.StockSurcharge + calc.StockMarkup;
        // Each item carries its own surcharge share and markup, so the three sums can differ from
        // the metal group's total.
        decimal entrance = calc.EntrancesMaterial + calc.EntrancesSurcharge + calc.EntrancesMarkup;
        // Misc material is kept apart here from the outside costs, which are added only after both
        // spreads.
        decimal misc = calc.MiscMaterial + calc.MiscSurcharge + calc.MiscMarkup;

        // What the metal group's total holds beyond the three items is spread
        // across them.
        (stock, entrance, misc) = Spread(
            calc.TotalMetal + calc.MetalSurcharge + calc.MetalAndMiscMarkup - (stock + entrance + misc),
            stock,
            entrance,
            misc
        );

        // Glass joins only the tax spread; it has no part in the metal group's gap.
        decimal glass = calc.GlassMaterial + calc.GlassSurcharge + calc.GlassMarkup;
        (stock, entrance, misc, glass) = Spread(calc.MaterialTax, stock, entrance, misc, glass);

        // Outside costs are added after the tax spread so they never shape the proportions used
        // for the metal gap or the material tax.
        misc += calc.TotalOutsideCosts;

        // The total labor split across the four labor groups in proportion
        // to each group's cost plus its markup.
        decimal[] labor = Allocate(
            calc.TotalLabor,
            calc.Fabrication + calc.FabricationMarkup,
            calc.Installation + calc.InstallationMarkup,
            calc.Glazing + calc.GlazingMarkup,
            calc.MiscLabor + calc.MiscLaborMarkup
        );

        // Labor is the total itself, not the sum of the four shares, though Allocate makes them
        // sum to it.
        return new FinalSummarySellLines
        {
            Stock = stock,
            Entrance = entrance,
            Misc = misc,
            Glass = glass,
            Labor = calc.TotalLabor,
            Fabrication = labor[0],
            Installation = labor[1],
            Glazing = labor[2],
            MiscLabor = labor[3],
        };
    }

    /// <summary><see cref="SpreadParts"/> over three buckets.</summary>
    private static (decimal, decimal, decimal) Spread(decimal amount, decimal first, decimal second, decimal third)
    {
        // The result keeps the argument order, so callers deconstruct into the same buckets they
        // passed.
        decimal[] parts = SpreadParts(amount, first, second, third);
        return (parts[0], parts[1], parts[2]);
    }

    /// <summary><see cref="SpreadParts"/> over four buckets.</summary>
    private static (decimal, decimal, decimal, decimal) Spread(
        decimal amount,
        decimal first,
        decimal second,
        decimal third,
        decimal fourth
    )
    {
        decimal[] parts = SpreadParts(amount, first, second, third, fourth);
        return (parts[0], parts[1], parts[2], parts[3]);
    }

    /// <summary>
    /// One value per bucket: <paramref name="amount"/> spread by
    /// <paramref name="weights"/>, each share topped off with its own weight,
    /// so the shares always sum to <paramref name="amount"/>. A
    /// <paramref name="amount"/> of zero returns the weights unchanged.
    /// </summary>
    private static decimal[] SpreadParts(decimal amount, params decimal[] weights)
    {
        // Allocate returns fresh shares; the weights array itself is never written.
        decimal[] parts = Allocate(amount, weights);
        for (int i = 0; i < weights.Length; i++)
        {
            // Adding each weight turns a share of the amount into the bucket's full value.
            // Example: amount 10 over weights 30 and 70 gives 3 + 30 and 7 + 70.
            parts[i] += weights[i];
        }

        return parts;
    }

    /// <summary>
    /// <paramref name="amount"/> split into one share per weight, in
    /// proportion to the weights' sum, with the final weight taking whatever
    /// the earlier shares left behind so the shares sum back to
    /// <paramref name="amount"/>. When the weights sum to zero the whole
    /// amount lands in the last bucket.
    /// </summary>
    private static decimal[] Allocate(decimal amount, params decimal[] weights)
    {
        // An empty weights array would fail on the last-index writes below; callers always pass at
        // least three.
        decimal[] parts = new decimal[weights.Length];
        decimal total = 0m;
        foreach (decimal weight in weights)
        {
            total += weight;
        }

        // Weights that cancel to zero (for example 5 and -5) also take this path, not only
        // all-zero weights.
        if (total == 0m)
        {
            parts[parts.Length - 1] = amount;
            return parts;
        }

        decimal running = 0m;
        for (int i = 0; i < weights.Length - 1; i++)
        {
            // Dividing before multiplying keeps each share within the amount's scale; decimal
            // division may round at its last digit.
            parts[i] = weights[i] / total * amount;
            running += parts[i];
        }

        // The last share absorbs any rounding left by the division, so the shares always sum
        // exactly to the amount. Example: 100 over weights 1, 1, 1 gives 33.33… twice and the
        // remainder last.
        parts[parts.Length - 1] = amount - running;
        return parts;
    }
}
