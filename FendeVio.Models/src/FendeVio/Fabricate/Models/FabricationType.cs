/*
 * Fabrication shapes with fixed integer values, plus name constants for two of them.
 */
namespace FendeVio.Fabricate.Models;

public enum FabricationType
{
	Hole = 0,
	CounterSink = 1,
	Slot = 2,
	Rectangle = 3,
	Circle = 4,
}

public static class FabricationTypeConstants
{
	/// <summary>
	/// nameof yields the member name, so these constants equal the enum names.
	/// </summary>
	public const string FAB_TYPE_HOLE = nameof(FabricationType.Hole);

	public const string FAB_TYPE_SLOT = nameof(FabricationType.Slot);
}
