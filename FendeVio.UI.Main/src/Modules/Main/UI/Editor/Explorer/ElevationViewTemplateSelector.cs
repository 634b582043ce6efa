/*
 * Chooses the elevation area's template from the bound item. Anything that is not a JobListItem
 * gets the no-job template, and a job whose ElevationItems is null or empty gets the no-elevations
 * template. Any other job gets the table template. If the chosen template property was never set,
 * a generated TextBlock template showing a bracketed missing-template note is returned instead of
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.UI.Jobs;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ElevationViewTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NoJobTemplate { get; set; }
        public DataTemplate NoElevationsTemplate { get; set; }
        public DataTemplate ElevationsTableTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is not JobListItem job)
                return NoJobTemplate ?? GetFallbackTemplate("NoJob");

            if (job.ElevationItems == null || job.ElevationItems.Count == 0)
                return NoElevationsTemplate ?? GetFallbackTemplate("NoElevations");

            return ElevationsTableTemplate ?? GetFallbackTemplate("ElevationsTable");
        }

        private static DataTemplate GetFallbackTemplate(string context)
        {
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetValue(TextBlock.TextProperty, $"[Missing template: {context}]");

            return new DataTemplate { VisualTree = factory };
        }
    }
}
