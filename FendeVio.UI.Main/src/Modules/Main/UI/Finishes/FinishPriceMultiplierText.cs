using System.Globalization;

namespace FendeVio.Modules.Main.UI.Finishes
{
    /// <summary>
    /// Display text for the same-price rule in the Finish Management view:
    /// a derived finish's prices are its source finish's prices times the
    /// multiplier.
    /// </summary>
    public static class FinishPriceMultiplierText
    {
        /// <summary>Rule multiplier as the user types and sees it — "0.5", "1.25".</summary>
        public static string FormatMultiplier(decimal? multiplier) =>
            (multiplier ?? 1m).ToString("0.00##", CultureInfo.CurrentCulture);

        /// <summary>
        /// Read-only label on a driven price field reporting the derivation —
        /// "Finish price multiplier: Wood Standard's price × 0.50. Edit Wood
        /// Standard to change these prices."
        /// </summary>
        public static string DescribeDerivedPrices(string sourceName, decimal? multiplier) =>
            $"Finish price multiplier: {sourceName}'s price × {FormatMultiplier(multiplier)}. " +
            $"Edit {sourceName} to change these prices.";

        /// <summary>
        /// Edit refusal when a driven price field is typed over —
        /// "Ultra Pine's prices are Wood Standard's prices × 0.50.
        /// Change Wood Standard's price instead." Points at the source
        /// finish as the place to make the change.
        /// </summary>
        public static string DescribeEditRefused(string finishName, string sourceName, decimal? multiplier) =>
            $"{finishName}'s prices are {sourceName}'s prices × {FormatMultiplier(multiplier)}. " +
            $"Change {sourceName}'s price instead.";
    }
}
