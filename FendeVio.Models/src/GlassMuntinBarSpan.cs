namespace FendeVio.Models
{
    /// <summary>
    /// One muntin bar, as the distance from the edge it's measured from and the thickness it's
    /// drawn. Horizontal bars are measured from the bottom, vertical bars from the left.
    /// </summary>
    public readonly struct GlassMuntinBarSpan
    {
        /// <summary>
        /// Values are not checked; GetGapsBetweenBars skips any bar whose thickness is zero or
        /// less.
        /// </summary>
        public GlassMuntinBarSpan(double origin, double thickness)
        {
            Origin    = origin;
            Thickness = thickness;
        }

        public double Origin    { get; }
        public double Thickness { get; }
    }
}
