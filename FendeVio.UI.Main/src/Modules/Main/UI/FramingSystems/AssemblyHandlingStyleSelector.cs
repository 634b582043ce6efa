/*
 * Picks a row style for assembly part items from three settable styles according to each item's
 * handling mode; items of any other type get no style (null).
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class AssemblyHandlingStyleSelector : StyleSelector
    {
        public Style OptimizeStyle { get; set; }
        public Style CountStyle { get; set; }
        public Style MeasureStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var part = item as AssemblyPartViewModel;
            if (part != null)
            {
                switch (part.Handling)
                {
                    case PartHandling.Count:
                        return this.CountStyle;
                    case PartHandling.Measure:
                        return this.MeasureStyle;
                    case PartHandling.Optimize:
                        return this.OptimizeStyle;
                }
                // Any Handling value other than Count, Measure or Optimize falls back to the count
                // style.
                return this.CountStyle;
            }
            return null;
        }
    }
}
