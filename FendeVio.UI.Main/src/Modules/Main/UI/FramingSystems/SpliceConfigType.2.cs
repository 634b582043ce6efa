/*
 * Lists three splice configuration kinds: vertical, horizontal plate and cover, and continuous
 * head and sill.
 */
namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public enum SpliceConfigType
    {
        Vertical,
        HorizontalPressurePlateAndCover,
        ContinuousHeadAndSill,
    }
}
