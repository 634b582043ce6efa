/*
 * Code-behind for a grid of CAD detail rows that keeps its saved column layout, passes row counts
 * and selection to the view model, and turns grid deletes and file drops into view model calls.
 * When the grid loads, a search filter is attached and the layout saved under CadDetails is loaded
 * once the dispatcher is idle. When the control unloads, the layout is written back and both
 * lifecycle handlers are detached. The DataContext is expected to be a CadDetailsViewModel, which
 * receives row counts on each item change, the current selection, delete requests and accepted
 * .dwg or .dxf paths.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalvaVex.MVVM.IO;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Cad;

/// <summary>
/// Interaction logic for CadDetailsView.xaml
/// </summary>
public partial class CadDetailsView : UserControl
{
    /// <summary>
    /// This name is distinct from the elevations overview layout, so each grid reads and writes its
    /// own saved layout file.
    /// </summary>
    private const string LAYOUT_FILE_BASENAME = "CadDetails";

    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;

    public CadDetailsView(IFileService fileService, IErrorLogger errorLogger)
    {
        InitializeComponent();

        Unloaded += Control_Unloaded;
        CadDetailsGrid.Loaded += GridView_Loaded;
        CadDetailsGrid.Items.CollectionChanged += OnCollectionChanged;

        _fileService = fileService;
        _errorLogger = errorLogger;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // A null DataContext skips the update; any other non-null value must be a
        // CadDetailsViewModel or the cast throws.
        if (DataContext is not null)
        {
            var viewModel = (CadDetailsViewModel)DataContext;

            // Both counts are read from the grid's item collection on each change, so the view
            // model's displayed and total figures are refreshed together.
            viewModel.DisplayedResults = CadDetailsGrid.Items.Count;
            viewModel.TotalResults = CadDetailsGrid.Items.TotalItemCount;
        }
    }

    #region Gridview Events

    private void GridView_Loaded(object sender, RoutedEventArgs e)
    {
        // The filter descriptor is created here, directly, while the layout load below is only
        // queued.
        SearchControl.CreateFilterDescriptor(CadDetailsGrid);

        // ContextIdle queues the load behind pending higher-priority dispatcher work such as
        // rendering, so the saved layout is applied after the grid's own loading work has run.
        Dispatcher.BeginInvoke(() =>
        {
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.LoadLayoutFor(CadDetailsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception _)
            {
            }
        }, System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    private void Control_Unloaded(object sender, RoutedEventArgs e)
    {
        // A save failure is passed to the error logger rather than thrown, so unloading still
        // completes and the handlers below are still removed.
        var layoutService = new GridLayoutService(_fileService, _errorLogger);
        try
        {
            layoutService.SaveLayoutFor(CadDetailsGrid, LAYOUT_FILE_BASENAME);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, false);
        }

        // Detaching makes loading and saving one-shot for this instance: if the same control is
        // loaded again, GridView_Loaded does not run and a later unload does not save.
        Unloaded -= Control_Unloaded;
        CadDetailsGrid.Loaded -= GridView_Loaded;
    }

    /// <summary>
    /// When neither Contains nor IsEqualTo is offered, the grid's own default operator is left
    /// unchanged.
    /// </summary>
    private void OnFilterOperatorsLoading(object? sender, FilterOperatorsLoadingEventArgs args)
    {
        //Prefer Contains as the default filter operator, falling back to IsEqualTo.
        if (args.AvailableOperators.Contains(FilterOperator.Contains))
        {
            args.DefaultOperator1 = FilterOperator.Contains;
        }
        else if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
        {
            args.DefaultOperator1 = FilterOperator.IsEqualTo;
        }
    }
    #endregion

    private void CadDetailsGrid_Deleting(object sender, GridViewDeletingEventArgs e)
    {
        var viewModel = (CadDetailsViewModel)DataContext;
        // Cancelling stops the grid from removing rows itself, so deletion happens only through
        // DeleteCadDetailCommand, and nothing happens when that command cannot execute.
        e.Cancel = true;
        if (viewModel.DeleteCadDetailCommand.CanExecute())
        {
            viewModel.DeleteCadDetailCommand.Execute();
        }
    }

    /// <summary>
    /// The view model's selection is refilled in place, so the commands that observe its count
    /// follow the grid.
    /// </summary>
    private void CadDetailsGrid_SelectionChanged(object? sender, SelectionChangeEventArgs e)
    {
        if (DataContext is not CadDetailsViewModel viewModel) return;

        viewModel.SelectedItems.Clear();
        // OfType drops selected items that are not CadDetailHeaderViewModel, so the view model's
        // collection holds only header rows; an empty grid selection leaves it empty.
        foreach (var item in CadDetailsGrid.SelectedItems.OfType<CadDetailHeaderViewModel>())
            viewModel.SelectedItems.Add(item);
    }

    private void ListBox_DragOver(object sender, DragEventArgs e)
    {
        // Only drags carrying a file list show the copy effect; marking the event handled stops it
        // from routing further.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void ListBox_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop)!;

            if (DataContext is CadDetailsViewModel viewModel)
            {
                // Extensions match case-insensitively, so a.DWG and b.dxf are passed on while
                // c.pdf or a name with no extension is skipped; each match goes to AddFileToUpload
                // one at a time.
                foreach (var file in files.Where(p =>
                {
                    string? extension = Path.GetExtension(p);
                    return extension is not null && (
                        extension.Equals(".dwg", StringComparison.InvariantCultureIgnoreCase)
                        || extension.Equals(".dxf", StringComparison.InvariantCultureIgnoreCase));
                }))
                {
                    viewModel!.AddFileToUpload(file);
                }
            }
        }
    }
}
