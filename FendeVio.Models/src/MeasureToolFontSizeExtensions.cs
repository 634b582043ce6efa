namespace FendeVio.Models
{
public static class MeasureToolFontSizeExtensions
{
	//Tier label heights follow a line-height ladder driven by a points base:
	public const double STANDARD_POINTS = 13.0;
	public const double STEP_POINTS = 2.0;

	public static double ToPoints(this MeasureToolFontSize size)
	{
		switch(size)
		{
			case MeasureToolFontSize.Standard:
				// Example ladder: Standard 13, Large 15, Larger 17 points.
				return STANDARD_POINTS;
			case MeasureToolFontSize.Large:
				return STANDARD_POINTS + STEP_POINTS;
			case MeasureToolFontSize.Larger:
				return STANDARD_POINTS + (STEP_POINTS * 2);
			// Any value not handled above falls back to the Large size, not Standard.
			default:
				return STANDARD_POINTS + STEP_POINTS;
		}
	}
}
}
