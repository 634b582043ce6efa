/*
 * Glass display modes: one row per cut, or grouped.
 */
namespace FendeVio.Modules.Main.UI.Glass;

public enum GlassViewMode
{
    PerCut,
    Grouped,
}
