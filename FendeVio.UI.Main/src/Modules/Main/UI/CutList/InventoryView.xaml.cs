/*
 * Code-behind for the inventory grid. Committed cell edits are handed to the view model's
 * SaveCommand, the search control builds its filter on the grid once the grid loads, and filter
 * menus default to Contains where it is offered.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.UI.Common.Behaviors;


namespace FendeVio.Modules.Main.UI.CutList
{
    public partial class InventoryView : UserControl, IClearFiltersHandler
    {
        private bool _isLoaded;

        public InventoryView()
        {
            InitializeComponent();
        }


        public void OnClearFilters()
        {
        }

        private void OnCellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs args)
        {
            if (DataContext == null)
            {
                return;
            }

            // Cancelled edits and edits that leave the value unchanged are skipped, so only a real
            // change triggers a save; that save writes the whole job and reprocesses elevations,
            // with the row's wrapper as the command parameter.
            if (args.EditAction == Telerik.Windows.Controls.GridView.GridViewEditAction.Cancel 
                || Equals(args.OldData, args.NewData))
            {
                return;
            }

            ((InventoryViewModel)DataContext).SaveCommand.Execute(args.Cell.DataContext);
        }

        private void OnGridViewLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
            }

            SearchControl.CreateFilterDescriptor(PickerViewGridView);
        }

        /// <summary>
        /// Prefers Contains and falls back to IsEqualTo; when neither is available, the default
        /// operator stays as it was.
        /// </summary>
        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.Contains))
            {
                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.Contains;
            }
            else if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.IsEqualTo;
            }
        }
    }
}
