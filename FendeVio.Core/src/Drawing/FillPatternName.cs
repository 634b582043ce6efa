using FendeVio.Models;

namespace FendeVio.Core.Drawing
{
    /// <summary>The hatch pattern a glass fill setting draws with.</summary>
    public static class FillPatternName
    {
        /// <summary>
        /// The hatch pattern name of a fill; an unassigned (or default) fill draws with the
        /// settings' glass pattern. "OUTLINE" means no fill; anything else unmapped is SOLID.
        /// </summary>
        public static string For(FillPatterns fill, RoamingDrawingSettings settings)
        {
            if (fill is FillPatterns.NotAssigned or FillPatterns.Default)
            {
                fill = settings?.GlassPattern ?? FillPatterns.Solid;
            }

            switch (fill)
            {
                case FillPatterns.CrossHatch:
                    return "CrossHatchPattern";
                case FillPatterns.Diagonal:
                    return "DiagonalPattern";
                case FillPatterns.Dotted:
                    return "DotPattern";
                case FillPatterns.Outline:
                    return "OUTLINE";
                default:
                    return "SOLID";
            }
        }
    }
}
