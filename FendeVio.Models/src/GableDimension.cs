/*
 * Adds a center height, and an original center height, to a glass cut.
 */
namespace FendeVio.Models
{
    public class GableDimension : GlassCutDimension
    {
        public double    CenterHeight { get; set; }
        public double OriginalCenterHeight { get; set; }
    }
}
