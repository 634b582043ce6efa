namespace FendeVio.Models
{
	/// <summary>
	/// Used by complex shapes where the height differs from one end of a cut line to the other.
	/// </summary>
	public class RakeDimension : GlassCutDimension
	{
		/// <summary>
		/// This holds the height at the right end of the cut line.
		/// </summary>
		public double RightHeight { get; set; }
		public double OriginalRightHeight { get; set; }
	}
}
