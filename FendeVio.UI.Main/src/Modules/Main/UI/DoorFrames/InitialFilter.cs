/*
 * Optional starting filter values for door-frame and door searches, where a null property means
 * that no value was given for it.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public class InitialFilter
    {
        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? Profile { get; set; }
        public DoorFrameType? DoorFrameType { get; set; }
    }

    public class InitialDoorFilter
    {
        public Hand? Hand { get; set; }
        public double? Width { get; set; }
        public Pivot? Pivot { get; set; }
        public ClosureType? Closure { get; set; }
        public double? Height { get; set; }
    }
}
