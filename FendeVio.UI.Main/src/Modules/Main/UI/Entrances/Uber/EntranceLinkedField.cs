/*
 * Entrance fields that can be linked: width, height, handing, closure, hinge.
 */
namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public enum EntranceLinkedField
{
	Width,
	Height,
	Handing,
	Closure,
	Hinge
}
