namespace FendeVio.UI.Main.UI.DoorLeaves;

/// <summary>
/// Result of the ZeroProfile hand-off prompt - the nonzero dimension correction is known, which
/// sides still carry 0, and what the user chose to fill them with.
/// </summary>
public enum ZeroProfileChoice
{
	/// <summary>
	/// StilesOnly is the default value; DoNothing leaves the zero sides as they are.
	/// </summary>
	StilesOnly,
	AllSides,
	DoNothing
}
