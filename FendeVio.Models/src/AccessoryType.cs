/*
 * Kinds of accessory, each with a fixed integer value.
 */
namespace FendeVio.Models;

public enum AccessoryType
{
	PerElevation = 0,
	PerLite = 1,
	PerDoorFrame = 2,
	PerDoor = 3,
	WaterDams = 4,
	ZoneBridges = 5,
	PerDoorLeaf = 6,
	PerDoorLite = 7,
	PerEntrance = 8,
}
