/*
 * CAD line styles, each with a display label from its Description attribute; DashDot shows as
 * "Dashdot".
 */
using System.ComponentModel;

namespace FendeVio.Models;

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
	SsgDash,
}
