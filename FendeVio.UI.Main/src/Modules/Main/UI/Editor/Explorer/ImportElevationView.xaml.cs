using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.UI.Common.Behaviors;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

public partial class ImportElevationView : UserControl, IClearFiltersHandler
{
    public ImportElevationView()
    {
        InitializeComponent();

        // Subscriptions are made on every Loaded, so a view loaded again adds further handlers to
        // the same view model.
        this.Loaded += (s, e) =>
        {
            // Force grid to refresh once things are attached
            if (DataContext is ImportElevationViewModel vm)
            {    
                //Hook the request for the buttons to be made visible.
                vm.RequestShowButtons += () =>
                {
                    ButtonPanel.Visibility = Visibility.Visible;
                };

                //If a new job was selected make the elevations grid invisible and then 
                //visible with a short delay.
                vm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(ImportElevationViewModel.SelectedJob))
                    {
                        ElevationsContentControl.Visibility = Visibility.Collapsed;

                        // Queued at Loaded priority so the re-show runs after layout and binding
                        // have processed the new job, making the grid rebuild for it rather than
                        // keep the previous job's rows.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ElevationsContentControl.Visibility = Visibility.Visible;
                        }), System.Windows.Threading.DispatcherPriority.Loaded);
                    }
                };
            }

            // Using Dispatcher to ensure it happens after binding/item creation
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Both grids start Collapsed in the XAML; only this deferred call reveals them,
                // after bindings have created their items.
                JobsGrid.Visibility = Visibility.Visible;
                ElevationsContentControl.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        };
    }

    /// <summary>
    /// The view model's SelectedItems is kept in step with the elevations grid in place, since its
    /// collection-changed handler refreshes the import command and the preview message.
    /// </summary>
    private void OnElevationsSelectionChanged(object? sender, SelectionChangeEventArgs e)
    {
        if (DataContext is ImportElevationViewModel vm)
        {
            foreach (var item in e.RemovedItems.OfType<FendeVio.UI.Main.UI.Jobs.ImportElevationListItem>())
            {
                vm.SelectedItems.Remove(item);
            }

            foreach (var item in e.AddedItems.OfType<FendeVio.UI.Main.UI.Jobs.ImportElevationListItem>())
            {
                vm.SelectedItems.Add(item);
            }
        }
    }

    private void OnGridViewLoaded(object sender, RoutedEventArgs args)
    {
        try
        {
            // Any exception here is swallowed, leaving the jobs grid without full-text search
            // rather than failing the load.
            SearchControl.CreateFilterDescriptor(JobsGrid);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// New filters default to Contains, falling back to StartsWith; if neither is offered the
    /// grid's own default stays.
    /// </summary>
    private void OnFilterOperatorsLoading(
    object sender,
    FilterOperatorsLoadingEventArgs args)
    {
        {
            if (args.AvailableOperators.Contains(FilterOperator.Contains))
            {
                args.DefaultOperator1 = FilterOperator.Contains;

                return;
            }

            if (args.AvailableOperators.Contains(FilterOperator.StartsWith))
            {
                args.DefaultOperator1 = FilterOperator.StartsWith;

                return;
            }
        }
    }

    public void OnClearFilters()
    {
        // Intentionally does nothing; there are no filters here to clear.
        return;
    }
}
