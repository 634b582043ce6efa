/*
 * Door leaf activity options, each with an explicit integer value and a display label from its
 * Description attribute.
 */
using System.ComponentModel;

namespace FendeVio.Models;

public enum ActiveLeaf
{
	[Description("None")]
	None = 0,

	[Description("Left Active")]
	Left = 1,

	[Description("Right Active")]
	Right = 2,

	[Description("Both Active")]
	Both = 3,

	[Description("Both Inactive")]
	Neither = 4,
}
