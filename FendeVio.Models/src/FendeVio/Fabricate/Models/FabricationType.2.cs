/*
 * Shapes of fabrication cut into a part, such as holes and slots.
 */
namespace FendeVio.Fabricate.Models
{
    public enum FabricationType
    {
        Hole,
        CounterSink,
        Slot,
        Rectangle,
        Circle
    }
}
