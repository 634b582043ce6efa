/*
 * Pairs a display label with an active-leaf value; DoorHanding lists four of these for paired
 * doors.
 */
namespace FendeVio.Models
{
    public record ActiveLeafOption(string Label, ActiveLeaf Value);
}
