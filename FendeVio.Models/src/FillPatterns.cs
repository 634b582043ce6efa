/*
 * Fill patterns with explicit values from zero to five. NotAssigned has no initializer, so it
 * takes the next value, six.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
	public enum FillPatterns
	{
		[Description("Default")]
		Default = 0,
		[Description("Solid")]
		Solid = 1,
		[Description("Cross Hatch")]
		CrossHatch = 2,
		[Description("Diagonal")]
		Diagonal = 3,
		[Description("Dotted")]
		Dotted = 4,
		[Description("Outline")]
		Outline = 5,
		// Members the v16 engine (FendeVio.Core) uses.
		NotAssigned,
	}
}
