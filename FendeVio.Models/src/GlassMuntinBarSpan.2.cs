namespace FendeVio.Models
{
    /// <summary>One muntin bar's 1-D span on an axis, in the muntin grid's DECIMAL model coordinates: a divider's bar along the grid X axis spans [Origin, Origin + Thickness].</summary>
    public readonly struct GlassMuntinBarSpan
    {
        /// <summary>
        /// No validation is done on the arguments, so a negative thickness is stored as given.
        /// </summary>
        public GlassMuntinBarSpan(double origin, double thickness)
        {
            Origin = origin;
            Thickness = thickness;
        }

        public double Origin { get; }
        public double Thickness { get; }
    }
}
