/*
 * Maps a PartHandling value to one of three styles set from markup, typically for combo box items;
 * each check tests both the item's type and its value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class ComboBoxPartHandlingStyleSelector : StyleSelector
    {
        public Style OptimizeStyle { get; set; }
        public Style CountStyle { get; set; }
        public Style MeasureStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is PartHandling && (PartHandling)item == PartHandling.Count) return CountStyle;
            else if (item is PartHandling && (PartHandling)item == PartHandling.Optimize) return OptimizeStyle;
            else if (item is PartHandling && (PartHandling)item == PartHandling.Measure) return MeasureStyle;
            // A non-PartHandling item, or any other enum value, gets null, meaning no style is
            // chosen.
            return null;
        }
    }
}
