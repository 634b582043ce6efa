/*
 * Lists the five entrance fields that can be linked, from width to hinge.
 */
namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public enum EntranceLinkedField
{
    Width,
    Height,
    Handing,
    Closure,
    Hinge,
}
