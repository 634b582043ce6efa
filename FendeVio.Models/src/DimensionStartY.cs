/*
 * Vertical datum that dimensions are measured from, with a display label for each.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
	public enum DimensionStartY
	{
		[Description("At Finish Floor")]
		AtFinishFloor,
		[Description("Above Caulk")]
		TopOfBottomCaulk,
		[Description("Above Sub Sill (vertical trim)")]
        TopOfSubSill,
	}
}
