/*
 * Fabrication minutes for a single door or a door pair, with or without a transom, plus a door
 * leaf adjustment.
 */
namespace FendeVio.CommonModels;

public class EntranceLaborFabricationMinutes
{
    public double SingleDoorWithTransom { get; set; }

    public double SingleDoorWithoutTransom { get; set; }

    public double DoorPairWithTransom { get; set; }

    public double DoorPairWithoutTransom { get; set; }

    public double DoorLeafAdjustment { get; set; }
}
