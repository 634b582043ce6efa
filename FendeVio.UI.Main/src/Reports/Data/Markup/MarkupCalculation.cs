using FendeVio.CommonModels;

namespace FendeVio.Reports.Data.Markup;

/// <summary>
/// The job's base cost components.
/// </summary>
public sealed class MarkupInputs
{
    /// <summary>Stock material cost.</summary>
    public decimal StockMaterialBase { get; init; }

    /// <summary>Entrance (door) material cost.</summary>
    public decimal DoorMaterialBase { get; init; }

    /// <summary>Miscellaneous material cost.</summary>
    public decimal MiscMaterialBase { get; init; }

    /// <summary>Glass material cost.</summary>
    public decimal GlassMaterialBase { get; init; }

    /// <summary>Fabrication labor cost.</summary>
    public decimal FabricationBase { get; init; }

    /// <summary>Installation labor cost.</summary>
    public decimal InstallationBase { get; init; }

    /// <summary>Glazing labor cost.</summary>
    public decimal GlazingBase { get; init; }

    /// <summary>Miscellaneous labor cost.</summary>
    public decimal MiscLaborBase { get; init; }

    /// <summary>Outside costs (miscellaneous charges).</summary>
    public decimal OutsideCostsBase { get; init; }
}

/// <summary>
/// The bid's pricing, from its raw costs through surcharges, markups and
/// taxes up to the job's grand total.
/// </summary>
public sealed class MarkupCalculationResult
{
    /// <summary>Stock material: cost from the line items or the typed override.</summary>
    public decimal StockMaterial { get; init; }

    /// <summary>Entrance material: cost from the line items or the typed override.</summary>
    public decimal EntrancesMaterial { get; init; }

    /// <summary>Miscellaneous material: cost from the line items or the typed override.</summary>
    public decimal MiscMaterial { get; init; }

    /// <summary>Glass material: cost from the line items or the typed override, plus its material adjustments.</summary>
    public decimal GlassMaterial { get; init; }

    /// <summary>
    /// The total of the three non-glass material groups — stock, entrance,
    /// and misc costs with the metal group's adjustments on them, before the
    /// surcharge and any markup.
    /// </summary>
    public decimal TotalMetal { get; init; }

    /// <summary>The metal group's material adjustments, folded into <see cref="TotalMetal"/>.</summary>
    public decimal MetalAdjustments { get; init; }

    /// <summary>
    /// The combined surcharge on the non-glass material groups and the metal
    /// adjustments.
    /// </summary>
    public decimal MetalSurcharge { get; init; }

    /// <summary>Stock's share of the items' surcharge, proportional to its share of the metal items.</summary>
    public decimal StockSurcharge { get; init; }

    /// <summary>Entrances' share of the items' surcharge.</summary>
    public decimal EntrancesSurcharge { get; init; }

    /// <summary>Miscellaneous material's share of the items' surcharge.</summary>
    public decimal MiscSurcharge { get; init; }

    /// <summary>
    /// Stock's markup: stock (plus its surcharge share when surcharges are
    /// marked up) at its own rate, else the metal and misc rate.
    /// </summary>
    public decimal StockMarkup { get; init; }

    /// <summary>Entrances' markup, figured the same way as <see cref="StockMarkup"/>.</summary>
    public decimal EntrancesMarkup { get; init; }

    /// <summary>Miscellaneous material's markup, figured the same way as <see cref="StockMarkup"/>.</summary>
    public decimal MiscMarkup { get; init; }

    /// <summary>
    /// The metal and misc group's total markup — the three items' markups plus
    /// the markup on <see cref="MetalAdjustments"/>.
    /// </summary>
    public decimal MetalAndMiscMarkup { get; init; }

    /// <summary>The metal and misc group total: <see cref="TotalMetal"/>, its surcharge when surcharges are marked up, and its markup.</summary>
    public decimal MetalMiscMarkupTaxTotal { get; init; }

    /// <summary>Glass's material adjustments, folded into <see cref="GlassMaterial"/>.</summary>
    public decimal GlassAdjustments { get; init; }

    /// <summary>The glass surcharge.</summary>
    public decimal GlassSurcharge { get; init; }

    /// <summary>
    /// The glass group's markup — on the glass plus its surcharge when
    /// surcharges are marked up, on the glass alone when they are not.
    /// </summary>
    public decimal GlassMarkup { get; init; }

    /// <summary>The glass group total: glass, its surcharge, and its markup.</summary>
    public decimal GlassMarkupTaxTotal { get; init; }

    /// <summary>The material tax, on the markups too when markup is taxed.</summary>
    public decimal MaterialTax { get; init; }

    /// <summary>Material subtotal: the metal and glass groups with their surcharges and markups, before tax.</summary>
    public decimal MaterialSubtotal { get; init; }

    /// <summary>Material total: both groups with their surcharges, markups, and the material tax.</summary>
    public decimal TotalMaterial { get; init; }

    /// <summary>Fabrication labor cost, after any override.</summary>
    public decimal Fabrication { get; init; }

    /// <summary>Installation labor cost, after any override.</summary>
    public decimal Installation { get; init; }

    /// <summary>Glazing labor cost, after any override.</summary>
    public decimal Glazing { get; init; }

    /// <summary>Miscellaneous labor cost, after any override.</summary>
    public decimal MiscLabor { get; init; }

    /// <summary>The labor adjustments.</summary>
    public decimal LaborAdjustments { get; init; }

    /// <summary>The job's labor before markup and tax, the same as <see cref="LaborSubtotal"/>.</summary>
    public decimal JobLabor { get; init; }

    /// <summary>
    /// Pre-markup labor subtotal: the four group costs plus the
    /// <see cref="LaborAdjustments"/>.
    /// </summary>
    public decimal LaborSubtotal { get; init; }

    /// <summary>Fabrication group markup, at its own rate when overridden, else the labor rate.</summary>
    public decimal FabricationMarkup { get; init; }

    /// <summary>Installation group markup.</summary>
    public decimal InstallationMarkup { get; init; }

    /// <summary>Glazing group markup.</summary>
    public decimal GlazingMarkup { get; init; }

    /// <summary>Miscellaneous labor group markup.</summary>
    public decimal MiscLaborMarkup { get; init; }

    /// <summary>The labor markup total: the four group markups plus the markup on the labor adjustments.</summary>
    public decimal LaborMarkup { get; init; }

    /// <summary>The labor tax, on the labor subtotal (plus its markup when markup is taxed).</summary>
    public decimal LaborTax { get; init; }

    /// <summary>Total labor: the <see cref="LaborSubtotal"/> with the labor markup and the labor tax.</summary>
    public decimal TotalLabor { get; init; }

    /// <summary>Outside costs, carried through from the cost inputs.</summary>
    public decimal OutsideCosts { get; init; }

    /// <summary>The markup on outside costs.</summary>
    public decimal OutsideMarkup { get; init; }

    /// <summary>The tax on outside costs (on the costs plus their markup when markup is taxed).</summary>
    public decimal OutsideTax { get; init; }

    /// <summary>Total outside costs: outside costs with their markup and tax.</summary>
    public decimal TotalOutsideCosts { get; init; }

    /// <summary>
    /// Markup subtotal: the material total, the outside costs with their
    /// markup, total labor, and the labor markup.
    /// </summary>
    public decimal MarkupSubtotal { get; init; }

    /// <summary>
    /// The job's final total: <see cref="TotalMaterial"/> plus
    /// <see cref="TotalLabor"/> plus <see cref="TotalOutsideCosts"/>.
    /// </summary>
    public decimal JobGrandTotal { get; init; }
}

/// <summary>
/// Chains the Markup Summary's derived values from the base cost inputs.
/// </summary>
/// <remarks>
/// Stateless, so one instance can be shared.
/// </remarks>
public sealed class MarkupCalculator : IMarkupCalculator
{
    /// <inheritdoc />
    /// <remarks>
    /// Every value accumulates at its own precision — no rounding.
    /// </remarks>
    public MarkupCalculationResult Calculate(MarkupSummary summary, MarkupInputs baseCosts)
    {
        // Both inputs are required; a null is rejected before any value is read.
        if (summary is null)
        {
            throw new ArgumentNullException(nameof(summary));
        }

        if (baseCosts is null)
        {
            throw new ArgumentNullException(nameof(baseCosts));
        }

        MarkupSummary s = summary;
        MarkupInputs c = baseCosts;

        // A missing flag means the default: surcharges are marked up and markup is taxed, matching
        // the toggles that clear a flag back to null.
        bool surchargesAreMarkedUp = s.SurchargesAreMarkedUp ?? true;
        bool markupIsTaxed = s.MarkupIsTaxed ?? true;

        // Glass material (overridden or from the glass line items) plus glass
        // adjustments.
        decimal glassAdjustments = SumAdjustments(s, MarkupAdjustmentCategory.Glass);
        // The adjustments are added to either source, so an override replaces only the line-item
        // cost, never the adjustments.
        decimal glassMaterial = (s.IsGlassOverrideCheckBoxChecked ? s.UserGlassMaterial : c.GlassMaterialBase) + glassAdjustments;

        // The glass markup is on the glass plus its surcharge when surcharges
        // are marked up, on the glass alone when they are not.
        decimal glassSurcharge = glassMaterial * s.GlassSurchargeRate;
        // Example: glass 1000, surcharge rate 0.05, markup rate 0.2 gives 200 when surcharges are
        // not marked up and 210 when they are.
        decimal glassMarkup =
            !surchargesAreMarkedUp ? glassMaterial * s.GlassMarkupRate : (glassMaterial + glassSurcharge) * s.GlassMarkupRate;

        // The glass surcharge is always in this total, whichever way the markup switch is set.
        decimal glassMarkupTaxTotal = glassMaterial + glassSurcharge + glassMarkup;

        // The material base for each metal item, with its own override flag
        // and the override amount.
        decimal stockMaterial = s.IsStockLengthsOverrideCheckBoxChecked ? s.UserStockMaterialTotal : c.StockMaterialBase;
        // Each item reads its own override flag, so one item can be overridden while the others
        // keep their line-item cost.
        decimal entrancesMaterial = s.IsEntrancesOverrideCheckBoxChecked ? s.UserDoorMaterialTotal : c.DoorMaterialBase;
        decimal miscMaterial = s.IsMiscOverrideCheckBoxChecked ? s.UserMiscMaterialTotal : c.MiscMaterialBase;

        // The metal group: the three items with the metal adjustments on them.
        decimal metalTotal = stockMaterial + entrancesMaterial + miscMaterial;
        // Material-category adjustments belong to the metal group only; glass adjustments were
        // summed separately above.
        decimal metalAdjustments = SumAdjustments(s, MarkupAdjustmentCategory.Metal);
        decimal totalMetal = metalTotal + metalAdjustments;

        // The surcharge on the metal items and on the metal adjustments.
        decimal metalSurcharge = metalTotal * s.MetalSurchargeRate;
        // The adjustments are surcharged at the metal rate but not split across the three items;
        // they stay in the combined surcharge only.
        decimal adjustmentsTarget = metalAdjustments * s.MetalSurchargeRate;
        // This combined surcharge is what the result exposes as MetalSurcharge.
        decimal metalAndMiscMarkupTax = metalSurcharge + adjustmentsTarget;

        // Each item's share of the items' surcharge.
        decimal stockSurcharge = SafeProportion(stockMaterial, metalTotal, metalSurcharge);
        // With a zero or negative metal total every item share is zero, while the combined
        // surcharge can still hold the adjustments' part.
        decimal entrancesSurcharge = SafeProportion(entrancesMaterial, metalTotal, metalSurcharge);
        decimal miscSurcharge = SafeProportion(miscMaterial, metalTotal, metalSurcharge);

        // Each item's markup rate: its own override, else the metal and misc rate.
        decimal stockMarkupRate = s.IsStockMarkupRateOverridden ? s.StockMarkupRate : s.MetalAndMiscMarkupRate;
        // An unoverridden rate falls back to the metal and misc rate; the adjustments always use
        // that group rate.
        decimal entrancesMarkupRate = s.IsEntrancesMarkupRateOverridden ? s.EntrancesMarkupRate : s.MetalAndMiscMarkupRate;
        decimal miscMarkupRate = s.IsMiscMarkupRateOverridden ? s.MiscMarkupRate : s.MetalAndMiscMarkupRate;

        decimal stockMarkup;
        decimal entrancesMarkup;
        decimal miscMarkup;
        decimal adjustmentsMarkup;
        decimal metalAndMiscMarkup;
        decimal metalAndMiscMarkupTaxTotal;
        // The two branches differ only in whether each markup base includes its surcharge and
        // whether the group total carries the surcharge.
        if (!surchargesAreMarkedUp)
        {
            stockMarkup = stockMaterial * stockMarkupRate;
            entrancesMarkup = entrancesMaterial * entrancesMarkupRate;
            miscMarkup = miscMaterial * miscMarkupRate;
            adjustmentsMarkup = metalAdjustments * s.MetalAndMiscMarkupRate;
            metalAndMiscMarkup = stockMarkup + entrancesMarkup + miscMarkup + adjustmentsMarkup;
            // In this branch the group total leaves out the surcharge, though the subtotal and tax
            // below still include it.
            metalAndMiscMarkupTaxTotal = totalMetal + metalAndMiscMarkup;
        }
        else
        {
            decimal stockMarkupBase = stockMaterial + stockSurcharge;
            decimal entrancesMarkupBase = entrancesMaterial + entrancesSurcharge;
            decimal miscMarkupBase = miscMaterial + miscSurcharge;
            stockMarkup = stockMarkupBase * stockMarkupRate;
            entrancesMarkup = entrancesMarkupBase * entrancesMarkupRate;
            miscMarkup = miscMarkupBase * miscMarkupRate;
            // The adjustments' markup base includes their own surcharge, mirroring the per-item
            // bases.
            adjustmentsMarkup = (metalAdjustments + adjustmentsTarget) * s.MetalAndMiscMarkupRate;
            metalAndMiscMarkup = stockMarkup + entrancesMarkup + miscMarkup + adjustmentsMarkup;
            metalAndMiscMarkupTaxTotal = totalMetal + metalAndMiscMarkupTax + metalAndMiscMarkup;
        }

        // The material subtotal always includes the surcharges, whichever markup switch is set.
        decimal materialSubtotal =
            glassMaterial + glassSurcharge + glassMarkup + totalMetal + metalAndMiscMarkupTax + metalAndMiscMarkup;

        // The material tax is on the markups too only when markup is taxed.
        decimal materialTax;
        decimal totalMaterial;
        // Untaxed markup: tax falls on cost plus surcharge, and the markups are added afterwards
        // untaxed. Example: base 1000, markup 200, rate 0.08 gives tax 80 rather than 96.
        if (!markupIsTaxed)
        {
            decimal metalTaxBase = totalMetal + metalAndMiscMarkupTax;
            decimal glassTaxBase = glassMaterial + glassSurcharge;
            materialTax = (glassTaxBase + metalTaxBase) * s.MaterialTaxRate;
            totalMaterial = metalTaxBase + glassTaxBase + glassMarkup + metalAndMiscMarkup + materialTax;
        }
        else
        {
            // Taxed markup: the markups join the tax base.
            decimal metalTaxBase = totalMetal + metalAndMiscMarkupTax + metalAndMiscMarkup;
            decimal glassTaxBase = glassMaterial + glassSurcharge + glassMarkup;
            materialTax = (glassTaxBase + metalTaxBase) * s.MaterialTaxRate;
            totalMaterial = metalTaxBase + glassTaxBase + materialTax;
        }

        // The four labor group costs, each with its override flag.
        decimal fabrication = s.IsFabricationOverrideCheckBoxChecked ? s.UserFabrication : c.FabricationBase;
        // Each labor group reads its own override flag and amount independently.
        decimal installation = s.IsInstallationOverrideCheckBoxChecked ? s.UserInstallation : c.InstallationBase;
        decimal glazing = s.IsGlazingOverrideCheckBoxChecked ? s.UserGlazing : c.GlazingBase;
        decimal miscLabor = s.IsMiscLaborOverrideCheckBoxChecked ? s.UserMiscLabor : c.MiscLaborBase;

        // Labor adjustments are added to the subtotal but split into no group; their markup always
        // uses the general labor rate.
        decimal laborAdjustments = SumAdjustments(s, MarkupAdjustmentCategory.Labor);
        decimal laborSubtotal = fabrication + installation + glazing + miscLabor + laborAdjustments;

        // Per-group markup rates — item override, else the general labor rate.
        decimal fabricationMarkupRate = s.IsFabricationMarkupRateOverridden ? s.FabricationMarkupRate : s.LaborMarkupRate;
        decimal installationMarkupRate = s.IsInstallationMarkupRateOverridden ? s.InstallationMarkupRate : s.LaborMarkupRate;
        decimal glazingMarkupRate = s.IsGlazingMarkupRateOverridden ? s.GlazingMarkupRate : s.LaborMarkupRate;
        decimal miscLaborMarkupRate = s.IsMiscLaborMarkupRateOverridden ? s.MiscLaborMarkupRate : s.LaborMarkupRate;

        // Each group's markup, the labor adjustments' markup, and the total
        // labor markup.
        decimal fabricationMarkup = fabrication * fabricationMarkupRate;
        decimal installationMarkup = installation * installationMarkupRate;
        decimal glazingMarkup = glazing * glazingMarkupRate;
        decimal miscLaborMarkup = miscLabor * miscLaborMarkupRate;
        decimal laborAdjustmentsMarkup = laborAdjustments * s.LaborMarkupRate;

        // Despite its name this holds only the labor markup; the result exposes it as LaborMarkup.
        decimal totalLabor = fabricationMarkup + installationMarkup + glazingMarkup + miscLaborMarkup + laborAdjustmentsMarkup;

        // The markup joins the tax base only when markup is taxed, as for material.
        decimal markupTax =
            markupIsTaxed ? (laborSubtotal + totalLabor) * s.LaborTaxRate : laborSubtotal * s.LaborTaxRate;

        // Total labor with its markup and tax.
        decimal totalLaborMarkupTax = laborSubtotal + markupTax + totalLabor;

        // Outside costs have no surcharge and no per-item rates; the one markup rate applies to
        // the whole amount.
        decimal outsideCostsMarkup = c.OutsideCostsBase * s.OutsideCostsMarkupRate;
        decimal outsideCostsTax =
            markupIsTaxed
                ? (c.OutsideCostsBase + outsideCostsMarkup) * s.OutsideCostsTaxRate
                : c.OutsideCostsBase * s.OutsideCostsTaxRate;
        decimal outsideCostsFullTotal = outsideCostsMarkup + c.OutsideCostsBase + outsideCostsTax;

        // The grand total is material, labor and outside costs, each already holding its markup
        // and tax.
        decimal jobGrandTotal = totalMaterial + totalLaborMarkupTax + outsideCostsFullTotal;
        // This adds the labor markup again on top of total labor, which already holds it.
        decimal markupSubtotal = totalMaterial + c.OutsideCostsBase + outsideCostsMarkup + totalLaborMarkupTax + totalLabor;

        return new MarkupCalculationResult
        {
            StockMaterial = stockMaterial,
            EntrancesMaterial = entrancesMaterial,
            MiscMaterial = miscMaterial,
            GlassMaterial = glassMaterial,
            TotalMetal = totalMetal,
            MetalAdjustments = metalAdjustments,
            MetalSurcharge = metalAndMiscMarkupTax,
            StockSurcharge = stockSurcharge,
            EntrancesSurcharge = entrancesSurcharge,
            MiscSurcharge = miscSurcharge,
            StockMarkup = stockMarkup,
            EntrancesMarkup = entrancesMarkup,
            MiscMarkup = miscMarkup,
            MetalAndMiscMarkup = metalAndMiscMarkup,
            MetalMiscMarkupTaxTotal = metalAndMiscMarkupTaxTotal,
            GlassAdjustments = glassAdjustments,
            GlassSurcharge = glassSurcharge,
            GlassMarkup = glassMarkup,
            GlassMarkupTaxTotal = glassMarkupTaxTotal,
            MaterialTax = materialTax,
            MaterialSubtotal = materialSubtotal,
            TotalMaterial = totalMaterial,
            Fabrication = fabrication,
            Installation = installation,
            Glazing = glazing,
            MiscLabor = miscLabor,
            LaborAdjustments = laborAdjustments,
            JobLabor = laborSubtotal,
            LaborSubtotal = laborSubtotal,
            FabricationMarkup = fabricationMarkup,
            InstallationMarkup = installationMarkup,
            GlazingMarkup = glazingMarkup,
            MiscLaborMarkup = miscLaborMarkup,
            LaborMarkup = totalLabor,
            LaborTax = markupTax,
            TotalLabor = totalLaborMarkupTax,
            OutsideCosts = c.OutsideCostsBase,
            OutsideMarkup = outsideCostsMarkup,
            OutsideTax = outsideCostsTax,
            TotalOutsideCosts = outsideCostsFullTotal,
            MarkupSubtotal = markupSubtotal,
            JobGrandTotal = jobGrandTotal,
        };
    }

    /// <summary>
    /// An item's share of <paramref name="surcharge"/>, in proportion to its
    /// share of <paramref name="total"/>; zero when the total is not positive.
    /// </summary>
    private static decimal SafeProportion(decimal itemAmount, decimal total, decimal surcharge)
        => total > 0 ? itemAmount / total * surcharge : 0m;

    /// <summary>
    /// An adjustment line's amount with its category's surcharge and markup.
    /// </summary>
    public decimal AdjustmentLineTotal(MarkupSummary summary, MarkupAdjustmentCategory category, decimal amount)
    {
        // The category is checked after the null guard, so an unknown category with a null summary
        // throws ArgumentNullException.
        if (summary is null)
        {
            throw new ArgumentNullException(nameof(summary));
        }

        // Null means the default, marked up, as in Calculate.
        bool surchargesAreMarkedUp = summary.SurchargesAreMarkedUp ?? true;

        // Labor lines get no surcharge and no tax, only the general labor markup.
        return category switch
        {
            MarkupAdjustmentCategory.Metal => AmountPlusSurchargeAndMarkup(
                amount, summary.MetalSurchargeRate, summary.MetalAndMiscMarkupRate, surchargesAreMarkedUp),
            MarkupAdjustmentCategory.Glass => AmountPlusSurchargeAndMarkup(amount, summary.GlassSurchargeRate, summary.GlassMarkupRate, surchargesAreMarkedUp),
            MarkupAdjustmentCategory.Labor => amount + (amount * summary.LaborMarkupRate),
            _ => throw new InvalidOperationException($"Unhandled adjustment category '{category}'."),
        };
    }

    /// <summary>
    /// A miscellaneous charge's price with the outside-cost markup.
    /// </summary>
    public decimal MiscellaneousChargeTotal(MarkupSummary summary, decimal price)
    {
        if (summary is null)
        {
            throw new ArgumentNullException(nameof(summary));
        }

        // Only markup is applied here; outside-cost tax is left out of a single charge's price.
        return price + (price * summary.OutsideCostsMarkupRate);
    }

    /// <summary>
    /// A group's <paramref name="amount"/> plus its surcharge and markup; the
    /// markup is on the surcharged amount when surcharges are marked up.
    /// </summary>
    private static decimal AmountPlusSurchargeAndMarkup(decimal amount, decimal surchargeRate, decimal markupRate, bool surchargesAreMarkedUp)
    {
        // The surcharge is always part of the result; the switch only decides whether the markup
        // is on it.
        decimal surcharge = amount * surchargeRate;
        decimal surcharged = surchargesAreMarkedUp ? amount + surcharge : amount;
        // Example: amount 100, surcharge rate 0.1, markup rate 0.2 gives 132 when marked up and
        // 130 when not.
        return amount + surcharge + surcharged * markupRate;
    }

    /// <summary>
    /// The sum of a category's adjustment-line amounts; zero when the summary
    /// carries none.
    /// </summary>
    private static decimal SumAdjustments(MarkupSummary summary, MarkupAdjustmentCategory category)
    {
        // A null list counts as no adjustments rather than an error.
        if (summary.AdjustmentLines is null)
        {
            return 0m;
        }

        decimal total = 0m;
        foreach (MarkupAdjustmentLine line in summary.AdjustmentLines)
        {
            // Null lines are skipped, so a sparse list sums to the lines present.
            if (line is not null && line.Category == category)
            {
                total += line.Amount;
            }
        }

        return total;
    }
}
