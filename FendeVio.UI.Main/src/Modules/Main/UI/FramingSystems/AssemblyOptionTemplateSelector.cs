/*
 * Chooses a template for each AssemblyOption by its AssemblyId: either of two divider markers
 * gives the divider template, a null or empty id the generic group template, and any other id the
 * specific assembly template; other items fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class AssemblyOptionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GenericGroupTemplate { get; set; }
        public DataTemplate SpecificAssemblyTemplate { get; set; }
        public DataTemplate DividerTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AssemblyOption option)
            {
                // Checked before the empty test because the marker ids are non-empty and would
                // otherwise get the specific template.
                if (option.AssemblyId == "HEADER_DIVIDER" || option.AssemblyId == "DIVIDER")
                {
                    return DividerTemplate;
                }
                // Generic group: no specific assembly ID
                if (string.IsNullOrEmpty(option.AssemblyId))
                {
                    return GenericGroupTemplate;
                }
                return SpecificAssemblyTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
