/*
 * Code-behind for a tabbed view with two Telerik grids: the stock list (PickerViewGridView) and
 * the total yield grid (YieldGrid). The string CollectionViewType records which grid is active.
 * Collection changes, Loaded events and tab switches push that grid's displayed and total item
 * counts into StockListViewModel. A single search control's filter moves to whichever tab is
 * selected. The stock grid's layout is loaded after it loads and saved on unload under the same
 * base name, and stock rows can be written out as CSV.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CsvHelper;
using CsvHelper.Configuration;
using CalvaVex.MVVM.IO;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Controls;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.CutList;

public partial class StockListView : UserControl, IClearFiltersHandler
{
    private bool _isLoaded;
    /// <summary>
    /// Set by the yield grid's first Loaded event.
    /// </summary>
    private bool _loadedYield;
    /// <summary>
    /// Holds "StockList", "TotalYield" or null, and chooses which grid's counts reach the view
    /// model.
    /// </summary>
    private string CollectionViewType;
    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;

    public StockListView(IFileService fileService, IErrorLogger errorLogger)
    {
        this._fileService = fileService;
        this._errorLogger = errorLogger;
        _loadedYield = false;
        InitializeComponent();
        Unloaded += Control_Unloaded;

        PickerViewGridView.Loaded += GridView_Loaded;
        YieldGrid.Loaded += YieldGridView_Loaded;
        // Both grids share one handler, which pushes counts from the active grid, whichever grid
        // raised the event.
        PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
        YieldGrid.Items.CollectionChanged += OnCollectionChanged;
    }

    public void OnClearFilters()
    {
    }

    private void OnCollectionChanged(object sender, EventArgs e)
    {
        if (DataContext != null)
        {
            // A direct cast, so a DataContext of any other type throws here.
            var vm = (StockListViewModel)DataContext;
            // A null type counts as the stock list, so counts come from the stock grid before any
            // Loaded event or tab change.
            if (CollectionViewType == null || CollectionViewType == "StockList")
            {
                vm.DisplayedResults = PickerViewGridView.Items.Count;
                vm.TotalResults = PickerViewGridView.Items.TotalItemCount;
            }

            if (CollectionViewType == "TotalYield")
            {
                vm.DisplayedResults = YieldGrid.Items.Count;
                vm.TotalResults = YieldGrid.Items.TotalItemCount;
            }
        }
    }


    private void YieldGridView_Loaded(object sender, RoutedEventArgs e)
    {
        // The first Loaded only sets the flag and leaves the active grid unchanged. From the
        // second Loaded on, the yield grid becomes active. Its counts are pushed on every Loaded
        // either way.
        if (_loadedYield)
            CollectionViewType = "TotalYield";
        else
            _loadedYield = true;

        if (DataContext != null)
        {
            var vm = (StockListViewModel)DataContext;
            vm.DisplayedResults = YieldGrid.Items.Count;
            vm.TotalResults = YieldGrid.Items.TotalItemCount;
        }
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is TabItem item)
        {
            // Removes the first search filter from each grid, so search text does not stay applied
            // to the grid being left.
            var searchfilter = PickerViewGridView.FilterDescriptors.OfType<GridViewSearchFilterDescriptor>()
                .FirstOrDefault();
            if (searchfilter != null)
                PickerViewGridView.FilterDescriptors.Remove(searchfilter);

            searchfilter = YieldGrid.FilterDescriptors.OfType<GridViewSearchFilterDescriptor>().FirstOrDefault();
            if (searchfilter != null)
                YieldGrid.FilterDescriptors.Remove(searchfilter);

            // The search text is cleared before the filter is rebuilt, so the new grid starts
            // unfiltered.
            SearchControl.SearchText = string.Empty;
            // Tabs are matched by header text. Any other header leaves both grids without a search
            // filter and keeps the current CollectionViewType.
            if (item.Header?.ToString() == "Stock List")
            {
                CollectionViewType = "StockList";

                try
                {
                    // A failure here is logged, and the counts below are still updated.
                    SearchControl.CreateFilterDescriptor(PickerViewGridView);
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch(ex);
                }

                if (DataContext != null)
                {
                    var vm = (StockListViewModel)DataContext;
                    vm.DisplayedResults = PickerViewGridView.Items.Count;
                    vm.TotalResults = PickerViewGridView.Items.TotalItemCount;
                }
            }
            else if (item.Header?.ToString() == "Total Yield")
            {
                CollectionViewType = "TotalYield";

                try
                {
                    SearchControl.CreateFilterDescriptor(YieldGrid);
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch(ex);
                }

                if (DataContext != null)
                {
                    var vm = (StockListViewModel)DataContext;
                    vm.DisplayedResults = YieldGrid.Items.Count;
                    vm.TotalResults = YieldGrid.Items.TotalItemCount;
                }
            }
        }
    }

    /// <summary>
    /// Load and save share this base name, so the layout saved on unload is the one loaded next
    /// time.
    /// </summary>
    private const string LAYOUT_FILE_BASENAME = nameof(StockListView);

    private void GridView_Loaded(object sender, RoutedEventArgs e)
    {
        CollectionViewType = "StockList";

        // Must delay load or the AdjustColumnWidths will not work in GridViewLayoutService.LoadLayoutFor
        // There is an exception caused by trying to adjust the column width to fit
        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
        {
            // A new layout service is created for each load, and none is kept between calls.
            var gridViewLayoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                gridViewLayoutService.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }));
    }

    /// <summary>
    /// Makes the stock grid active and attaches the search filter to it. Unlike the tab handler,
    /// exceptions from CreateFilterDescriptor are not caught here.
    /// </summary>
    private void OnGridViewLoaded(object sender, RoutedEventArgs e)
    {
        CollectionViewType = "StockList";

        if (!_isLoaded)
            _isLoaded = true;

        SearchControl.CreateFilterDescriptor(PickerViewGridView);
    }


    private void Control_Unloaded(object sender, RoutedEventArgs e)
    {
        // The stock grid's column layout is saved each time the control unloads. Failures are
        // logged, not thrown.
        var stockListLayoutService = new GridLayoutService(_fileService, _errorLogger);
        try
        {
            stockListLayoutService.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }

    private void OnFilterOperatorsLoading(object sender, Telerik.Windows.Controls.FilterOperatorsLoadingEventArgs args)
    {
        // Sets the default first filter operator to Contains when that operator is available, and
        // otherwise to IsEqualTo. If neither is available, the default is left alone.
        const FilterOperator CONTAINS = FilterOperator.Contains;
        if (args.AvailableOperators.Contains(CONTAINS))
            args.DefaultOperator1 = CONTAINS;
        else
        {
            const FilterOperator IS_EQUAL_TO = FilterOperator.IsEqualTo;
            if (args.AvailableOperators.Contains(IS_EQUAL_TO))
                args.DefaultOperator1 = IS_EQUAL_TO;
        }
    }

    private void PickerViewGridView_Sorted(object sender, GridViewSortedEventArgs e)
    {
        // Without a view model the sort is not recorded. Otherwise the column's unique name and
        // new sorting state go to SavePin.
        if (DataContext == null)
            return;

        ((StockListViewModel)DataContext).SavePin(e.Column.UniqueName, e.Column.SortingState);
    }

    private void RadMenu_ItemClick(object sender, RadRoutedEventArgs e)
    {
        var clickedItem = e.OriginalSource as RadMenuItem;
        // Checkable items that share a Tag under the same parent behave like radio buttons.
        // Checking one unchecks the others, and items with other Tags are untouched.
        if (clickedItem.IsCheckable && clickedItem.Tag != null)
        {
            var groupItems = GetSiblingGroupItems(clickedItem);
            if (groupItems != null)
                foreach (var subItem in groupItems)
                    if (!ReferenceEquals(subItem, clickedItem))
                        subItem.IsChecked = false;
        }
    }

    private List<RadMenuItem> GetSiblingGroupItems(RadMenuItem currentItem)
    {
        // Top-level items have no parent RadMenuItem, so null is returned and no siblings change.
        var parent = currentItem.ParentOfType<RadMenuItem>();
        if (parent == null)
            return null;

        var result = new List<RadMenuItem>();
        foreach (var toSort in parent.Items)
        {
            // Items without a generated container give null and are skipped. The result includes
            // currentItem itself, and the caller skips it by reference.
            var subItem = parent.ItemContainerGenerator.ContainerFromItem(toSort) as RadMenuItem;
            if (subItem != null && subItem.Tag != null && subItem.Tag.Equals(currentItem.Tag)) result.Add(subItem);
        }

        return result;
    }

    private void Reports_OnClick(object sender, RoutedEventArgs e)
    {
        // Hands the button's DataContext to its context menu so the menu's bindings resolve
        // against the same view model, then opens the menu.
        Export.ContextMenu.DataContext = Export.DataContext;
        Export.ContextMenu.IsOpen = true;
    }

    public void Export_OnClick(object sender, RoutedEventArgs e)
    {
        ExportButton.ContextMenu.DataContext = ExportButton.DataContext;
        ExportButton.ContextMenu.IsOpen = true;
    }


    public void ExportCsv(List<StockItemWrapper> items, TextWriter textWriter)
    {
        // en-US fixes the number format, so decimals use "." whatever the user's culture.
        var culture = new CultureInfo("en-US");

        // With leaveOpen false, disposing the CsvWriter also closes textWriter, so the caller
        // cannot write to it afterwards.
        using (var csv = new CsvWriter(textWriter, culture, false))
        {
            // The header goes straight to textWriter as one line. Each row's fields below follow
            // its column order exactly.
            textWriter.WriteLine(
                "Part Number, Description, Stock Number, Quantity Of Cuts, Length, Used, Drop, Yield, Weight, Cost, Multiplier, Finish Name, Quantity Of Cuts, Cut Pieces, Inventory Item");
            foreach (var item in items)
            {
                csv.WriteField(item.PartNumber);
                csv.WriteField(item.Description);
                csv.WriteField(item.StockNumber);
                // Both "Quantity Of Cuts" columns, this one and the one after Finish Name, are
                // filled from PiecesCount.
                csv.WriteField(item.PiecesCount);
                csv.WriteField(item.Length);
                csv.WriteField(item.Used);
                csv.WriteField(item.Drop);
                csv.WriteField(item.Yield);
                csv.WriteField(item.Weight);
                csv.WriteField(item.Cost);
                csv.WriteField(item.Multiplier);
                csv.WriteField(item.FinishName);
                csv.WriteField(item.PiecesCount);
                csv.WriteField(item.CutPieces);
                csv.WriteField(item.IsInventoryItem);
                // Ends the row, so each wrapper produces exactly one CSV record.
                csv.NextRecord();
            }
        }
    }

}
