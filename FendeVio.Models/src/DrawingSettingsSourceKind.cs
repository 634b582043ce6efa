/*
 * Whether drawing settings come from a personal or a team source.
 */
namespace FendeVio.Models
{
    public enum DrawingSettingsSourceKind
    {
        Personal,
        Team
    }
}
