/*
 * Row container that keeps two templates: the new-row look, loaded from the NewRow_ControlTemplate
 * component resource, and the default template, which ExtendedDataGrid records. Clicking a
 * placeholder row that shows the new-row look switches it to the default template, makes it the
 * grid's current item and starts editing its first cell.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.Controls
{
    public class ExtendedDataGridRow : DataGridRow
    {
        public ExtendedDataGridRow()
        {
            ComponentResourceKey resourceKey = new ComponentResourceKey(typeof(ExtendedDataGridRow), "NewRow_ControlTemplate");
            // FindResource throws when the key cannot be resolved, so this resource must be
            // reachable from every row that is constructed.
            NewRowControlTemplate = FindResource(resourceKey) as ControlTemplate;

            AddHandler(FrameworkElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown));
        }

        public ControlTemplate DefaultRowControlTemplate { get; set; }
        public ControlTemplate NewRowControlTemplate { get; set; }

        protected void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var thisRow = (DataGridRow)sender;

            if (thisRow.Item == CollectionView.NewItemPlaceholder
                && thisRow.Template == this.NewRowControlTemplate)
            {
                thisRow.Template = this.DefaultRowControlTemplate;
                thisRow.UpdateLayout();

                DependencyObject parent = VisualTreeHelper.GetParent(thisRow);
                // Compares the exact type, so an element whose type derives from ExtendedDataGrid
                // is passed over.
                while (parent != null && parent.GetType() != typeof(ExtendedDataGrid))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                if (parent == null)
                {
                    return;
                }

                var dataGrid = (ExtendedDataGrid)parent;

                dataGrid.CurrentItem = thisRow.Item;
                var cell = DataGridHelper.GetCell(dataGrid, dataGrid.Items.IndexOf(thisRow.Item), 0);

                // Posted so that focus and BeginEdit run after the current mouse handling
                // finishes; with no synchronization context, nothing is posted.
                SynchronizationContext.Current?.Post(o =>
                {
                    cell.Focus();
                    dataGrid.BeginEdit();
                }, null);
            }

        }
    }
}
