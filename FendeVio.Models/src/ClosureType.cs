/*
 * Door closure mountings with display names. None comes last, so its implicit value is four.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
	public enum ClosureType
	{
		[Description("Overhead Concealed")]
		OverheadConcealed,
		[Description("Surface Mount")]
		OverheadSurfaceMount,
		[Description("Other")]
		Other,
		[Description("Bottom Concealed")]
		BottomConcealed,
		/// <summary>No closure given.</summary>
		None,
	}

}
