/*
 * Code-behind for the error grid. On construction it adds a descending sort on the Severity
 * column. When the context menu opens, it selects the clicked row and asks the view model to build
 * the silence menu for that row, or clears the menu items.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Models;
using FendeVio.UI.Common;
using FendeVio.UI.Common.UI;
using Prism.Commands;
using Telerik.Windows.Data;
using System.ComponentModel.Design;
using FendeVio.Core;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Errors
{
    /// <summary>
    /// Interaction logic for ErrorListView.xaml
    /// </summary>
    public partial class ErrorListView : UserControl
    {
        public ErrorListView()
        {
            InitializeComponent();

            // Any exception while adding the sort is ignored, so the view still finishes
            // constructing.
            try
            {
                var upSort =
                new SortDescriptor();
                upSort.Member = "Severity";
                upSort.SortDirection = ListSortDirection.Descending;
                ErrorListGridView.SortDescriptors.Add(upSort);
            }
            catch { }
        }


        private void RadContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadContextMenu contextMenu = (RadContextMenu)sender;

            GridViewRow row = contextMenu.GetClickedElement<GridViewRow>();

            var selectedItem = row?.DataContext as ValidationErrorRow;

            // Bind context menu items based on the selected row
            var vm = (ErrorListViewModel)DataContext;

            // Makes the right-clicked row the grid selection; this is null when the click was not
            // on a row.
            ErrorListGridView.SelectedItem = selectedItem;

            // Rows with Error severity, and clicks outside any row, get null menu items, so hard
            // errors never offer silencing.
            if (selectedItem != null && selectedItem.Severity != ErrorSeverity.Error)
            {
                vm.LoadContextMenuForItem(selectedItem);
            }
            else
            {
                vm.ContextMenuItems = null;
            }
        }
    }
}
