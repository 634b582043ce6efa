/*
 * Code-behind for the final-parts grid. It restores the grid's saved layout after load and saves
 * it on unload under one base name. As rows change it pushes displayed and total counts into the
 * view model. It builds fixed columns for nested adjustment grids and mirrors selection into the
 * view model. Delete requests are cancelled in the grid and replayed through the view model, with
 * rules set by each adjustment's source.
 */
using CalvaVex.MVVM.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Controls;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public partial class FinalPartsView
    {
        public event EventHandler<int[]> GridViewChange;

        /// <summary>
        /// Load and save use this same base name, so a saved layout is the one restored next time.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "FinalPartsView";
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        public FinalPartsView(IErrorLogger errorLogger, IFileService fileService)
        {
            InitializeComponent();
            _errorLogger = errorLogger;
            _fileService = fileService;
            var layoutService = new GridLayoutService(new FileService(), errorLogger);
            Unloaded += Control_Unloaded;
            FinalPartsGridView.Loaded += GridView_Loaded;
            FinalPartsGridView.Items.CollectionChanged += OnCollectionChanged;
        }

        void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading is queued at Render priority rather than run inside the Loaded event, and
            // any failure is swallowed so a bad layout file never stops the view from showing.
            Dispatcher.BeginInvoke(new Action(() => {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);
                try
                {
                    layoutService.LoadLayoutFor(FinalPartsGridView, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                    //ignore          
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                // A failed save is passed to the error logger instead of being thrown from the
                // unload event.
                layoutService.SaveLayoutFor(FinalPartsGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            if (DataContext != null)
            {
                var context = (FinalPartsViewModel)DataContext;
                // Items counts only what the grid currently shows, while TotalItemCount counts all
                // items, so filtering shows up as a gap between the two values.
                context.DisplayedResults = FinalPartsGridView.Items.Count;
                context.TotalResults = FinalPartsGridView.Items.TotalItemCount;
            };
        }

        private void PrintClick(object sender, RoutedEventArgs e)
        {
            ((FinalPartsViewModel)DataContext).PrintRows = FinalPartsGridView.Items;
        }

        private void PickerViewGridView_DataLoading(object sender, GridViewDataLoadingEventArgs e)
        {
            var grid = (GridViewDataControl)sender;

            // Only nested grids have a parent row, so the top-level grid keeps its own column
            // setup.
            if (grid.ParentRow != null)
            {
                grid.AutoGenerateColumns = false;
                grid.ShowGroupPanel = false;

                var column1 = new GridViewDataColumn();
                // Quantity and Reason are editable unless the row's IsReadOnly is true, while
                // Source is always read-only.
                column1.DataMemberBinding = new Binding("Quantity");
                column1.IsReadOnlyBinding = new Binding("IsReadOnly");
                grid.Columns.Add(column1);

                var column2 = new GridViewDataColumn();
                column2.DataMemberBinding = new Binding("Source");
                column2.IsReadOnly = true;
                grid.Columns.Add(column2);

                var column3 = new GridViewDataColumn();
                column3.DataMemberBinding = new Binding("Reason");
                column3.IsReadOnlyBinding = new Binding("IsReadOnly");
                grid.Columns.Add(column3);

                var viewModel = ((FinalPartsViewModel)DataContext);
                // Takes the child grid's current selection before the selection is bound to the
                // view model on the next line.
                viewModel.SelectedAdjustment = (FinalPartAdjustment)grid.SelectedItem;
                // TwoWay lets a selection in the child grid and a value set on the view model
                // update each other.
                grid.SetBinding(GridViewDataControl.SelectedItemProperty, new Binding("SelectedAdjustment") { Source = viewModel, Mode = BindingMode.TwoWay });
            }
        }

        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            // The filter descriptor is created before TotalResults is set from the grid's item
            // count.
            SearchControl.CreateFilterDescriptor(FinalPartsGridView);
            if (DataContext != null)
            {
                var context = (FinalPartsViewModel)DataContext;
                context.TotalResults = FinalPartsGridView.Items.Count;
            }
        }

        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            // Try set Contains first
            if (args.AvailableOperators.Contains(FilterOperator.Contains))
            {
                // If neither Contains nor IsEqualTo is offered, the grid's own default operator
                // stays in place.
                args.DefaultOperator1 = FilterOperator.Contains;
            }
            // Else just set it to IsEqualTo
            else if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = FilterOperator.IsEqualTo;
            }
        }

        public void OnClearFilters()
        {
        }

        private void FinalPartsView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            var layoutService = new GridLayoutService(new FileService(), _errorLogger);
            try
            {
                layoutService.SaveLayoutFor(FinalPartsGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception)
            {
                //ignore          
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Queuing Delete and executing it raises the grid's Deleting event, so the source
            // rules in FinalPartsGridView_Deleting apply here too.
            FinalPartsGridView.PendingCommands.Add(RadGridViewCommands.Delete);
            FinalPartsGridView.ExecutePendingCommand();
        }

        /// <summary>
        /// Keeps the view model's SelectedItems, which Reset and Change Multipliers read, in step
        /// with the grid's selection.
        /// </summary>
        private void FinalPartsGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Does nothing when there is no view model or when its SelectedItems is null.
            if (DataContext is not FinalPartsViewModel { SelectedItems: { } selected })
                return;

            // Removed items are handled before added ones, so a row that appears in both lists
            // ends up selected.
            foreach (var item in e.RemovedItems.OfType<FinalPartViewModel>())
                selected.Remove(item);
            foreach (var item in e.AddedItems.OfType<FinalPartViewModel>())
                selected.Add(item);
        }

        private void FinalPartsGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            // Cancelling stops the grid from removing rows itself; each removal below goes through
            // the view model.
            e.Cancel = true;
            var viewModel = (FinalPartsViewModel)DataContext;
            foreach (var datum in e.Items)
            {
                if (datum is FinalPartAdjustment adjustment)
                {
                    if (adjustment.Source == MiscPartSource.UserAdded)
                    {
                        viewModel.DeleteAdjustmentFromJob((adjustment));
                        // The flag is on only while the adjustment is removed from its parent, and
                        // finally clears it even if the removal throws.
                        viewModel.SuspendUnitsNeededChangeHandler = true;
                        try
                        {
                            adjustment.Parent.RemoveAdjustment(adjustment);
                        }
                        finally { viewModel.SuspendUnitsNeededChangeHandler = false; }
                    }
                    if (adjustment.Source == MiscPartSource.Generated)
                    {
                        viewModel.ShowMessageCannotRemoveGeneratedAdjustment();
                    }
                    if (adjustment.Source == MiscPartSource.Inventory)
                    {
                        viewModel.ShowMessageCannotRemoveInventory();
                    }
                }
                else if (datum is FinalPartViewModel vm)
                {
                    // A generated adjustment takes precedence over every other source: a row
                    // holding one Generated and one UserAdded adjustment is set to 0, and its
                    // UserAdded adjustment stays.
                    var containsGeneratedAdjustment = (from a in vm.Adjustments
                                                       where a.Source ==
                                                              MiscPartSource.Generated
                                                       select a)
                        .Any();
                    if (containsGeneratedAdjustment)
                    {
                        viewModel.AdjustListItemTo0(vm);
                    }
                    else if ((from a in vm.Adjustments where a.Source == MiscPartSource.Inventory select a).Any())
                    {
                        viewModel.ShowMessageCannotRemoveInventory();
                    }
                    else
                    {
                        //avoid modifying a list we're iterating over
                        var adjustmentsToRemove = vm.Adjustments.ToList();

                        foreach (FinalPartAdjustment a in adjustmentsToRemove)
                        {
                            viewModel.DeleteAdjustmentFromJob(a);
                            vm.RemoveAdjustment(a);
                        }

                        //if all unplaced adjustments were removed, remove the placeholder in the list also
                        viewModel.RemoveFinalPartsListItemIfEmpty(vm);

                    }
                }

            }

            // Runs once after every selected row has been handled, not once per row.
            viewModel.UpdateJobIfAnyPendingChanges();
        }
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            FinalPartsGridView.PrintPreview("Final Parts");
        }

        private void Reports_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed || e.LeftButton == MouseButtonState.Pressed)
            {
                // A ContextMenu does not take its DataContext from the button it belongs to, so it
                // is copied over before the menu opens beside the grid.
                Print.ContextMenu.DataContext = Print.DataContext;
                Print.ContextMenu.PlacementTarget = FinalPartsGridView;
                Print.ContextMenu.IsOpen = true;
            }
        }

        private void UseUnitPricingCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked box, or a null IsChecked, counts as false, which shows Total and
            // PackagesToOrder and hides TotalByUnits. Checking the box reverses all three.
            bool usePricePerUnit = ((CheckBox)sender).IsChecked.GetValueOrDefault();
            TotalColumn.IsVisible = !usePricePerUnit;
            TotalByUnitsColumn.IsVisible = usePricePerUnit;
            FinalPartsGridView.Columns["PackagesToOrder"].IsVisible = !usePricePerUnit;
        }
    }
}
