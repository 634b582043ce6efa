/*
 * Code-behind for a glass tool tab. It pairs a wrapper that turns a GlassCommand into display
 * fields with a view whose handlers pass grid and control events to the GlassToolTabViewModel held
 * in DataContext. Committed cell edits, colour picks and colour clears all go through
 * SaveEditToGlassProductCommand. Deletes from the grid, a row button or a context menu all go
 * through DeleteGlassProduct, and a grid delete is first checked by CanDeleteGlassProduct.
 * Handlers cast DataContext directly, so they expect it to be that view model, and most of them
 * log exceptions instead of letting them escape.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using ColorPickerLib.Controls;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Services;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

/// <summary>
/// Copies a GlassCommand's ids and indexes into flat, bindable properties and adds the product
/// description plus a text label for where the glass applies.
/// </summary>
public class GlassCommandWrapper
{
    public GlassCommandWrapper(GlassCommand glassCommand, string productDescription)
    {
        Id = glassCommand.Id;
        RowIndex = glassCommand.RowIndex;
        ColumnIndex = glassCommand.ColumnIndex;
        GlassId = glassCommand.GlassId;
        IsNotInDrawing = glassCommand.IsNotInDrawing;
        DoorLeafLiteIndex = glassCommand.DoorLeafLiteIndex;
        Description = productDescription;


        // Every combination of the two flags assigns a label: neither flag gives "Column: 2 | Row:
        // 3" for column 2 and row 3, IsAddToRow gives "Row: 3" even when IsAddToElevation is also
        // set, and only IsAddToElevation alone gives "Whole Elevation".
        if (!glassCommand.IsAddToElevation && !glassCommand.IsAddToRow)
        {
            IndexesInfo = $"Column: {ColumnIndex} | Row: {RowIndex}";
        }
        else if (glassCommand.IsAddToRow)
        {
            IndexesInfo = $"Row: {RowIndex}";
        }
        else if (glassCommand.IsAddToElevation)
        {
            IndexesInfo = $"Whole Elevation";
        }
    }

    public string Id { get; set; }
    /// <summary>
    /// Shows the last six characters, so "A1B2C3D4" becomes "B2C3D4"; Substring needs the id to be
    /// at least six characters long and not null, and the same holds for GlassId below.
    /// </summary>
    public string DisplayId => Id.ToString().Substring(Id.ToString().Length - 6, 6);
    public string GlassDisplayId => GlassId.ToString().Substring(GlassId.ToString().Length - 6, 6);
    public int RowIndex { get; set; }
    public int ColumnIndex { get; set; }
    public string IndexesInfo { get; set; }
    public string GlassId { get; set; }
    public bool IsNotInDrawing { get; set; }
    public string Description { get; set; }
    public int? DoorLeafLiteIndex { get; set; }
}

public partial class GlassToolTabView : UserControl
{
    /// <summary>
    /// Resolves to "GlassToolTabView" and serves as the base name under which this grid's column
    /// layout is loaded and saved.
    /// </summary>
    const string LAYOUT_FILE_BASENAME = nameof(GlassToolTabView);

    private readonly GridLayoutService _gridLayoutService;
    private readonly IErrorLogger _errorLogger;

    // Track subscription to avoid double-subscribing
    private bool _layoutChangeSubscribed;
        public GlassToolTabView(IFileService fileService, IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;

            // The layout service gets the same file service and logger as the view, so layout
            // failures are reported through the same logger.
            _gridLayoutService = new GridLayoutService(fileService, errorLogger);

            InitializeComponent();

            // Use Loaded (not ContentRendered) so it works even if the grid isn't inside a Window.
            PickerViewGridView.Loaded += GridView_Loaded;
        }
    private void GridView_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Posting at ContextIdle lets the layout load run after the dispatcher's pending loading
        // and rendering work, so the grid's columns exist first.
        Dispatcher.BeginInvoke(new System.Action(() =>
        {
            try
            {
                _gridLayoutService.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);

                // Loaded can fire again when the grid re-enters the visual tree, so the layout is
                // reloaded each time but change tracking is hooked only once.
                if (!_layoutChangeSubscribed)
                {
                    _gridLayoutService.SubscribeToLayoutChanges(PickerViewGridView, LAYOUT_FILE_BASENAME);
                    _layoutChangeSubscribed = true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }), DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// Sets the first filter operator to Contains when the column offers it, falls back to
    /// IsEqualTo, and otherwise leaves the grid's own default.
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

    private void OnCellEditEnded(object? sender, GridViewCellEditEndedEventArgs args)
    {
        if (args.EditAction != Telerik.Windows.Controls.GridView.GridViewEditAction.Commit)
        {
            return;
        }

        // Skips the save only when the old and new values are the same object; equal but distinct
        // values still go on to the save below.
        if (ReferenceEquals(args.OldData, args.NewData))
        {
            return;
        }

        if (DataContext is null)
        {
            return;
        }

        var viewModel = (GlassToolTabViewModel)DataContext;

        // Passes the edited row's item, taken from the cell's DataContext, and not the new cell
        // value.
        viewModel.SaveEditToGlassProductCommand.Execute(args.Cell.DataContext);
    }
    /// <summary>
    /// Runs after the grid has already removed the rows; OfType drops any removed item that is not
    /// a GlassProductWrapper.
    /// </summary>
    private async void PickerViewGridView_Deleted(object sender, GridViewDeletedEventArgs e)
    {
        try
        {
            var viewModel = (GlassToolTabViewModel)DataContext;

            await viewModel.DeleteGlassProduct(e.Items.OfType<GlassProductWrapper>());
        }
        catch (Exception exception)
        {
            _errorLogger.Catch2(exception);
        }
    }

    private void PickerViewGridView_Deleting(object sender, GridViewDeletingEventArgs e)
    {
        try
        {
            var viewModel = (GlassToolTabViewModel)DataContext;
            // Cancels the grid's delete unless the view model allows it for these items; an
            // exception below also cancels, so nothing is removed when the check fails.
            e.Cancel = !viewModel.CanDeleteGlassProduct(e.Items.OfType<GlassProductWrapper>());
        }
        catch (Exception exception)
        {
            e.Cancel = true;
            _errorLogger.Catch2(exception);
        }
    }

    private async void PickerViewGridViewButton_Deleted(object sender, RoutedEventArgs e)
    {
        try
        {
            var viewModel = (GlassToolTabViewModel)DataContext;

            if (e.Source is RadButton button)
            {
                // The row button's DataContext is the row item; when it is not a
                // GlassProductWrapper, nothing is deleted.
                var item = button.DataContext as GlassProductWrapper;
                if (item is not null)
                {
                    var itemsToDelete = new List<GlassProductWrapper> { item };
                    await viewModel.DeleteGlassProduct(itemsToDelete);
                }
            }
        }
        catch (Exception exception)
        {
            _errorLogger.Catch2(exception);
        }
    }

    private async void PickerViewGridViewContextItem_Deleted(object sender, RoutedEventArgs e)
    {
        try
        {
            var viewModel = (GlassToolTabViewModel)DataContext;

            if (e.Source is RadMenuItem menuItem)
            {
                // Here the menu item's DataContext is the view model itself, so its current
                // SelectedItem is deleted, and nothing happens when no item is selected.
                var item = menuItem.DataContext as GlassToolTabViewModel;
                if (item is { SelectedItem: not null })
                {
                    var itemsToDelete = new List<GlassProductWrapper> { item.SelectedItem };
                    await viewModel.DeleteGlassProduct(itemsToDelete);
                }
            }
        }
        catch (Exception exception)
        {
            _errorLogger.Catch2(exception);
        }
    }

    private void RadMenuItem_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
    {
    }

    private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
    {
        // Ensure the binding context exists
        if (DataContext is null)
        {
            return;
        }

        // 1. FILTER: Ignore programmatic changes (when dropdown opens/closes)
        if (Equals(e.OldValue, e.NewValue))
        {
            return;
        }

        // 2. GET THE CONTROL
        if (sender is not ColorPicker colorPicker)
        {
            return;
        }

        // 3. USER INTERACTION CHECK
        var isMouseOver = colorPicker.IsMouseOver;
        // Treats the change as the user's only while the mouse is over the picker or keyboard
        // focus is inside it; other changes return without saving.
        var isUserNavigation = colorPicker.IsKeyboardFocusWithin;

        if (!isMouseOver && !isUserNavigation)
        {
            return;
        }

        // 4. GET THE DATA ITEM
        // Note: We use colorPicker.DataContext, NOT the event sender root
        if (colorPicker.DataContext is not GlassProductWrapper item)
        {
            return;
        }

        var viewModel = (GlassToolTabViewModel)DataContext;
        // The whole row item is saved, which carries the colour value the picker has just set on
        // it.
        viewModel.SaveEditToGlassProductCommand.Execute(item);

        // 6. FOCUS FIX: Move focus away immediately.
        // This prevents the control from being stuck in edit mode.
        colorPicker.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    private void ClearColor_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            // Get the item from the Button's Tag
            if (button.Tag is GlassProductWrapper item)
            {
                // Clears the colour on the item first so that the save below stores the row with
                // no colour.
                item.DisplayColor = null;

                var viewModel = (GlassToolTabViewModel)DataContext;

                // Save the change using your existing Update Command
                viewModel.SaveEditToGlassProductCommand.Execute(item);
            }
        }
    }

    private void EditGlassProduct_Clicked(object sender, Telerik.Windows.RadRoutedEventArgs e)
    {
        try
        {
            var viewModel = (GlassToolTabViewModel)DataContext;

            // Opening the editor is left to the view model; any exception it throws is logged
            // through Catch2.
            viewModel.OpenEditGlassProduct();
        }
        catch (Exception exception)
        {
            _errorLogger.Catch2(exception);
        }
    }
}
