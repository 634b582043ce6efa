/*
 * Lists which door leaves are active; each Description attribute supplies the member's display
 * text.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
	public enum ActiveLeaf
	{
		[Description("None")]
		None,
		[Description("Left Active")]
		Left,
		[Description("Right Active")]
		Right,
		[Description("Both Active")]
		Both,
        [Description("Both Inactive")]
		Neither
	}
}
