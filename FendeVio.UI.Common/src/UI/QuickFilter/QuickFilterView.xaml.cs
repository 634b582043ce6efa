/*
 * Turns radio-button checks into grid filter values. Each radio button's GroupName must match a
 * field's Header, and its Tag must hold the enum's integer value. Checking sets the matching
 * FilterDescriptor to that enum member's name, and unchecking resets it to UnsetValue. LoadFilters
 * must run first, because it creates the descriptors these handlers look up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using FendeVio.UI.Common.Extensions;
using UserControl = System.Windows.Controls.UserControl;

namespace FendeVio.UI.Common.UI.QuickFilter
{
    public partial class QuickFilterView : UserControl
    {
        public QuickFilterView()
        {
            InitializeComponent();
        }

        public void LoadFilters(Telerik.Windows.Controls.RadGridView picker)
        {
            ((QuickFilterViewModel)DataContext).InitFilterDescriptors(picker);
        }

        private void RadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Tag is unboxed straight to int, so it must hold a boxed int, not a string.
            SetFilterValue(sender as Telerik.Windows.Controls.RadRadioButton, (int)(sender as RadioButton).Tag);
        }

        private void RadioButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            SetFilterValue(sender as Telerik.Windows.Controls.RadRadioButton);
        }

        private void SetFilterValue(RadioButton rb, int index = -1)
        {
            var ctx = (QuickFilterViewModel)DataContext;
            // No null checks follow. A group name with no matching field, or a field with no
            // descriptor, throws.
            var field = ctx.FilterableFieldsList.FirstOrDefault(x => x.Header == rb.GroupName);
            var descriptor = ctx.FilterDescriptorsList.FirstOrDefault(x => x.Member == field.FilterDescriptorMemberName);
            // The selection is stored on the first field with the same enum Type, which is the
            // field just found unless two fields share a type.
            ctx.FilterableFieldsList.FirstOrDefault(x => x.Type == field.Type).SelectedValue = index;
            // Example: Tag 2 on an enum whose value 2 is named Closed makes the descriptor compare
            // the member to "Closed". A number with no named member gives null.
            descriptor.Value = index == -1 ? Telerik.Windows.Data.FilterDescriptor.UnsetValue : Enum.GetName(field.Type, index);
        }

        /// <summary>
        /// Unchecking each button also fires the Unchecked handler, and the loop afterward unsets
        /// every descriptor, including any without a button.
        /// </summary>
        private void Reset_OnClick(object sender, RoutedEventArgs e)
        {
            var ctx = (QuickFilterViewModel)DataContext;
            foreach (var rb in FindVisualChildren<Telerik.Windows.Controls.RadRadioButton>(FiltersGrid))
            {
                rb.IsChecked = false;
            }

            foreach (var descriptor in ctx.FilterDescriptorsList)
            {
                descriptor.Value = Telerik.Windows.Data.FilterDescriptor.UnsetValue;
            }
        }

        /// <summary>
        /// Walks the visual tree depth first, yielding each match before its descendants and
        /// searching inside matches as well.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
