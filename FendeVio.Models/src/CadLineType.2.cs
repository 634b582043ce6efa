/*
 * CAD line styles whose Description gives the display name. The members take implicit values from
 * zero in declared order, so reordering changes them.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
		public enum CadLineType
		{
			[Description("Continuous")]
			Continuous,
			[Description("Dashed")]
			Dashed,
			[Description("Hidden")]
			Hidden,
			[Description("Center")]
			Center,
			[Description("Phantom")]
			Phantom,
			[Description("Dot")]
			Dot,
			[Description("Dashdot")]
			DashDot,
			[Description("Short Dash")]
			ShortDash,
			[Description("Dash")]
			Dash,
			[Description("Long Dash")]
			LongDash,
			[Description("SSG Dash")]
			SsgDash
		}
}
