using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.UI.Common.UI.DoorGlyphs
{
    /// <summary>
    /// Resolves the <see cref="DataTemplate"/> for an active leaf; a missing or unknown
    /// active leaf resolves to the placeholder.
    /// </summary>
    public class ActiveLeafGlyphTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var activeLeafOption = item as ActiveLeafOption;
            // Accepts either an ActiveLeafOption wrapper or a raw ActiveLeaf value; anything else
            // becomes null.
            var activeLeaf = activeLeafOption != null ? activeLeafOption.Value
                : item is ActiveLeaf raw ? raw
                : (ActiveLeaf?)null;

            if (!activeLeaf.HasValue || !System.Enum.IsDefined(activeLeaf.Value))
            {
                return (container as FrameworkElement)?.TryFindResource("DoorGlyph_Placeholder") as DataTemplate;
            }

            // The key is built from the enum member name, so renaming an ActiveLeaf member
            // requires a matching DataTemplate key.
            return (container as FrameworkElement)?.TryFindResource($"DoorGlyph_Active_{activeLeaf.Value}") as DataTemplate;
        }
    }
}
