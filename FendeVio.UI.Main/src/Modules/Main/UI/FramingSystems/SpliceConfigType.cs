/*
 * Splice configuration kinds: vertical, horizontal plate-and-cover, continuous head and sill.
 */
namespace FendeVio.Modules.Main.UI.FramingSystems;

public enum SpliceConfigType
{
    Vertical,
    HorizontalPressurePlateAndCover,
    ContinuousHeadAndSill
}
