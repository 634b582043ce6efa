/*
 * Door leaf construction styles: standard, frameless or flush.
 */
namespace FendeVio.Models
{
    public enum DoorLeafType {
        Standard,
        Frameless,
        Flush
    }
}
