using MongoDB.Bson;

namespace FendeVio.Core.Metadata
{
  public class CaulkJointSection
  {
    public double X { get; set; }
    /// <summary>
    /// A larger Y value means lower on the drawing.
    /// </summary>
    public double Y { get; set; } // Keep in mind that Y is flipped because WPF elevations are drawn from a top-left origin.
    public double Thickness { get; set; }
    public double Length { get; set; }
    public double Angle { get; set; }
    public CaulkJointLocation Location { get; set; }
  }
}
