namespace FendeVio.Models;

/// <summary>
/// Values are numbered explicitly; PerDoorLeaf was added after ZoneBridges, so the numbers do not
/// follow a grouped order.
/// </summary>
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
	// Members the v16 engine (027) uses.
	Closer,
	DOOR_INTERIOR,
	DoorClosure,
	DoorGlass,
	DoorPush,
	DoorThreshold,
	Threshold,
	/// <summary>Hardware accessories.</summary>
	HARDWARE,
	/// <summary>Weatherstrip accessories.</summary>
	WEATHERSTRIP,
	/// <summary>Threshold accessories.</summary>
	THRESHOLD,
}
