using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Common.UI.DoorGlyphs
{
    /// <summary>
    /// Resolves the inward-swing <see cref="DataTemplate"/> for a bare hand name --
    /// "Left", "Right" or "Pair". Any other value resolves to the placeholder.
    /// </summary>
    public class HandNameGlyphTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            string resourceKey;
            // Matching is exact and case-sensitive; null or a non-string item falls to the
            // placeholder. An inward swing flips facing, as in HandingGlyphTemplateSelector, so
            // Left selects the right-facing glyph.
            switch (item as string)
            {
                case "Left":
                    resourceKey = "DoorGlyph_R_In";
                    break;
                case "Right":
                    resourceKey = "DoorGlyph_L_In";
                    break;
                case "Pair":
                    resourceKey = "DoorGlyph_Pair_In";
                    break;
                default:
                    resourceKey = "DoorGlyph_Placeholder";
                    break;
            }

            // Returns null when no template with that key is defined.
            return (container as FrameworkElement)?.TryFindResource(resourceKey) as DataTemplate;
        }
    }
}
