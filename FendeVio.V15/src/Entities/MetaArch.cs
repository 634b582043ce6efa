/*
 * Describes one arch by its height, panel span, circle center, radius and start and end angles,
 * plus whether horizontals continue under it.
 */
namespace FendeVio.Entities
{
    public class MetaArch
    {
        public double Height { get; set; }
        public int StartPanel { get; set; }
        public int EndPanel { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public bool RunHorizontalsUnderArch { get; set; }
    }
}
