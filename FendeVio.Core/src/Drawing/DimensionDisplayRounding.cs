using System;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Core.Drawing
{
    /// <summary>
    /// The rounding a drawing's dimension setting asks for: Raw shows 1/32", the others the
    /// nearest 1/16" or 1/8". Metric values are not rounded.
    /// </summary>
    public static class DimensionDisplayRounding
    {
        /// <summary>Glass sizes are rounded like dimensions only when the setting says so; else Raw.</summary>
        public static DimensionRounding EffectiveGlassRounding(DimensionRounding rounding, bool applyToGlassLites)
        {
            return applyToGlassLites ? rounding : DimensionRounding.Raw;
        }

        public static int GetFractionDenominator(DimensionRounding rounding, bool isMetric)
        {
            if (isMetric) return 32;
            return rounding switch
            {
                DimensionRounding.NearestSixteenth => 16,
                DimensionRounding.NearestEighth => 8,
                _ => 32
            };
        }

        /// <summary>The value rounded to the nearest fraction of an inch the setting shows.</summary>
        public static double RoundInches(double value, DimensionRounding rounding, bool isMetric)
        {
            if (isMetric) return value;
            var denominator = GetFractionDenominator(rounding, isMetric);
            return Math.Round(value * denominator, MidpointRounding.AwayFromZero) / denominator;
        }
    }

    /// <summary>Inches as feet and inches, e.g. 63.5 gives 5'-3 1/2".</summary>
    public static class ArchitecturalDimensionFormat
    {
        public static string ToArchitectural(double inches, int denominator)
        {
            return Fract.MakeFraction(inches, true, denominator);
        }
    }
}
