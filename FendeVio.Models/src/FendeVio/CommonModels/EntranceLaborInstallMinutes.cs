/*
 * Installation minutes for the same four entrance layouts as fabrication, plus a door leaf
 * adjustment and a door leaf hardware time.
 */
namespace FendeVio.CommonModels;

public class EntranceLaborInstallMinutes
{
    public double SingleDoorWithTransom { get; set; }

    public double SingleDoorWithoutTransom { get; set; }

    public double DoorPairWithTransom { get; set; }

    public double DoorPairWithoutTransom { get; set; }

    public double DoorLeafAdjustment { get; set; }

    public double DoorLeafHardware { get; set; }
}
