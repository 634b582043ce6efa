/*
 * Ways a fabrication is placed, with fixed integer values.
 */
namespace FendeVio.Fabricate.Models;

public enum HowFabricationApplied
{
	AtJoint = 0,
	DloPoint = 1,
	Spaced = 2,
	DloSpaced = 3,
}
