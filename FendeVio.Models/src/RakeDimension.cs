namespace FendeVio.Models
{
    /// <summary>
    /// A <see cref="GlassCutDimension"/> with a right-side measurement.
    /// </summary>
    public class RakeDimension : GlassCutDimension
    {
        /// <summary>
        /// RightHeight and OriginalRightHeight are separate values; nothing here keeps them in
        /// step.
        /// </summary>
        public double RightHeight { get; set; }

        public double OriginalRightHeight { get; set; }
    }
}
