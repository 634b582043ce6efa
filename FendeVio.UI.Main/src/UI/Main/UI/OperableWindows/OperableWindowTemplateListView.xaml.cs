/*
 * Code-behind for the grid that lists operable window templates. It persists the grid's column
 * layout under the class name, loading it after the grid loads and saving it when the control
 * unloads. It also mirrors grid state into the OperableWindowTemplateListViewModel held in
 * DataContext: item counts on every collection change, the selection on every selection change,
 * and a save for each committed cell edit. The handlers that cast DataContext throw if it holds
 * another type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Interop;
using CalvaVex.MVVM.IO;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.OperableWindows;

/// <summary>
/// Interaction logic for OperableWindowTemplateListView.xaml
/// </summary>
public partial class OperableWindowTemplateListView : UserControl, IClearFiltersHandler
{
    /// <summary>
    /// One base name serves both load and save, so a layout saved on unload is the one read on the
    /// next load.
    /// </summary>
    private const string LAYOUT_FILE_BASENAME = nameof(OperableWindowTemplateListView);

    private readonly IFileService _fileService;
    private readonly IErrorLogger _errorLogger;

    public OperableWindowTemplateListView(IFileService fileService, IErrorLogger errorLogger)
    {
        _fileService = fileService;
        _errorLogger = errorLogger;
        InitializeComponent();

        Unloaded += Control_Unloaded;
        PickerViewGridView.Loaded += GridView_Loaded;
        PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// Runs on every change to the grid's item view; with a null DataContext the counts are not
    /// updated.
    /// </summary>
    private void OnCollectionChanged(object? sender, EventArgs e)
    {
        if (DataContext != null)
        {
            var vm = (OperableWindowTemplateListViewModel)DataContext;
            vm.DisplayedResults = PickerViewGridView.Items.Count;
            vm.TotalResults = PickerViewGridView.Items.TotalItemCount;
        }
    }

    private void GridView_Loaded(object sender, RoutedEventArgs e)
    {
        // Deferred to Render priority so the layout is applied after the grid finishes loading; a
        // failure goes to the error logger and the grid keeps its default layout.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            var layoutSvc = new GridLayoutService(_fileService, _errorLogger);
            try { layoutSvc.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME); }
            catch (Exception ex) { _errorLogger.Catch(ex, false); }
        }), System.Windows.Threading.DispatcherPriority.Render);
    }

    private void Control_Unloaded(object sender, RoutedEventArgs e)
    {
        // Saved on every unload, so column changes made during the visit are kept for the next
        // load.
        var layoutSvc = new GridLayoutService(_fileService, _errorLogger);
        try { layoutSvc.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME); }
        catch (Exception ex) { _errorLogger.Catch(ex, false); }
    }
    
    private void OnGridViewLoaded(object sender, RoutedEventArgs args)
    {
        // Builds the search control's filter descriptor over PickerViewGridView whenever the
        // sender is a RadGridView.
        if (sender is RadGridView rgv)
            SearchControl.CreateFilterDescriptor(PickerViewGridView);
    }

    private void OnCellEditEnded(object? sender, GridViewCellEditEndedEventArgs args)
    {
        // Skips edits that were not committed and edits whose old and new data compare equal with
        // ==.
        if (args.EditAction != GridViewEditAction.Commit || args.OldData == args.NewData)
            return;
        if (DataContext == null) 
            return;
        
        var vm = (OperableWindowTemplateListViewModel)DataContext;
        var item = (OperableWindowTemplateViewModel)args.Cell.ParentRow.Item;
        
        // Passes the row's Id to the list view model's SaveCommand, so each committed edit saves
        // that one template.
        vm.SaveCommand.Execute(item.Id);
    }

    private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
    {
        // Makes Contains the first default filter operator where a column offers it, otherwise
        // IsEqualTo; columns offering neither keep the grid's default.
        if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.Contains))
        {
            args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.Contains;
        }
        else if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.IsEqualTo))
        {
            args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.IsEqualTo;
        }
    }

    public void OnClearFilters()
    {
        
    }

    private void PickerViewGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
    {
        if (DataContext == null) 
            return;
        
        var vm = (OperableWindowTemplateListViewModel)DataContext;
        var rgv = sender as RadGridView;

        // Replaces the view model's selection with a new collection of every selected row cast to
        // OperableWindowTemplateViewModel; a sender that is not a RadGridView yields null.
        vm.SelectedItems = (sender is RadGridView r)
            ? [.. r.SelectedItems.Cast<object>().Select(x => (OperableWindowTemplateViewModel)x)]
            : null!;
    }
}
