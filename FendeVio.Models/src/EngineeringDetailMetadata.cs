using FendeVio.Models;

namespace FendeVio.Models
{
    // this is metadata for the engineering detail
    public class EngineeringDetailMetadata
    {
        public double Area { get; set; }
        public double BoundingBoxWidth { get; set; }
        public double BoundingBoxHeight { get; set; }
    }
}
