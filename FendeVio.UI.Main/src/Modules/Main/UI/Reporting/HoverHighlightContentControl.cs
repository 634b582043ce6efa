/*
 * Registers its own default style key, so WPF looks up this control's template by its own type
 * rather than by ContentControl's.
 */
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Reporting
{
    public class HoverHighlightContentControl : ContentControl
    {
        static HoverHighlightContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HoverHighlightContentControl),
                new System.Windows.FrameworkPropertyMetadata(typeof(HoverHighlightContentControl)));
        }
    }
}
