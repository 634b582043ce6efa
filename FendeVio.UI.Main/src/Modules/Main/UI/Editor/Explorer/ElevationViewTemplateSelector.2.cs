using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Jobs;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ElevationViewTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NoJobTemplate { get; set; }

        public DataTemplate NoElevationsTemplate { get; set; }

        public DataTemplate ElevationsTableTemplate { get; set; }

        /// <summary>
        /// Chooses between the NoJob, NoElevations and ElevationsTable templates. A missing
        /// template falls back to a visible placeholder text instead of rendering nothing.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-JobListItem is the only case where we show the NoJob view
            // This includes `null`, but checking for that explicitly is pointless and can actually cause some weirdness (don't do it)
            if (!(item is JobListItem job))
            {
                return NoJobTemplate ?? GetFallbackTemplate("NoJob");
            }

            // If we have a JobListItem AND its Elevations collection is either
            // null or an empty collection, we show the NoElevations view
            return (job.ElevationItems == null || job.ElevationItems.Count == 0)
                ? NoElevationsTemplate ?? GetFallbackTemplate("NoElevations")
                : ElevationsTableTemplate ?? GetFallbackTemplate("ElevationsTable");
        }

        /// <summary>
        /// Built in code so a missing XAML template shows up on screen during development instead
        /// of failing silently.
        /// </summary>
        private static DataTemplate GetFallbackTemplate(string context)
        {
            var fallbackVisualTree = new FrameworkElementFactory(typeof(TextBlock));
            fallbackVisualTree.SetValue(TextBlock.TextProperty, $"[Missing template: {context}]");
            return new DataTemplate { VisualTree = fallbackVisualTree };
        }
    }
}
