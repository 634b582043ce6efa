namespace FendeVio.Models
{
    /// <summary>
    /// FinishCode is value zero, so a default style appends the finish code rather than omitting
    /// the suffix.
    /// </summary>
    public enum PartSuffixStyle
    {
        /// <summary>
        /// Suffix is the Finish Code associated with the member.
        /// </summary>
        FinishCode,

        /// <summary>
        /// Suffix is omitted entirely.
        /// </summary>
        None,

        /// <summary>
        /// Suffix is the Finish Code and Fixed Finish Length
        /// </summary>
        ObeFinishAndLength,

        /// <summary>
        /// Suffix is the Finish Code, on optimized parts only.
        /// </summary>
        SazFinishOnlyAfterNumeric,
        /// <summary>The finish suffix is added only to optimized (stock) parts.</summary>
        Virtual,
    }
}
