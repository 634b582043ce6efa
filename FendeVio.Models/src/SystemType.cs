/*
 * Values start at 1, so a default 0 matches no member.
 */
namespace FendeVio.Models
{
    public enum SystemType
    {
        Framing = 1,
        DoorFrame = 2,
        Door = 3
    }
}
