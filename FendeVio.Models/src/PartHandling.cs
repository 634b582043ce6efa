namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the handling and size rules for a particular part.
    /// </summary>
    public enum PartHandling
    {
        /// <summary>
        /// Count items
        /// </summary>
        Count,

        /// <summary>
        /// Measured by length
        /// </summary>
        Measure,

        /// <summary>
        /// Standardizes length
        /// </summary>
        Optimize,
        // Members the v16 engine (FendeVio.Core) uses.
        PAINT,
        SCREEN,
        // Members the screens use.
        AddDeduct,
        AddDeductAmount,
        AddDeductPercentage,
        AddLength,
        AddSpace,
        Both,
        Closure,
        Deduct,
        Field,
        MinimumHSS,
        Normal,
        Spacing,
        AlwaysInclude,
    }
}
