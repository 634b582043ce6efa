/*
 * Code-behind for a Telerik grid of glass products that hands edits and selection to the
 * GlassPickerViewModel in its DataContext. The grid's column layout is loaded from a file once the
 * grid has loaded and the dispatcher is idle, and saved back when the view unloads, both under the
 * same base name, with failures logged instead of thrown. Committed cell edits, user-made color
 * changes and color clears each pass the affected row to the view model's SaveCommand. Selection
 * and item-collection changes copy the grid's selected rows and item counts into the view model;
 * most handlers do nothing while there is no DataContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ColorPickerLib.Controls;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Controls;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.UI;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// Interaction logic for GlassPickerView.xaml
    /// </summary>
    public partial class GlassPickerView : IClearFiltersHandler
    {
        /// <summary>
        /// Base name shared by load and save so both use the same layout file.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = nameof(GlassPickerView);
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        public GlassPickerView(IFileService fileService, IErrorLogger errorLogger)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;

            InitializeComponent();

            Unloaded += Control_Unloaded;
            PickerViewGridView.Loaded += GridView_Loaded;

            // Nastaviť CollectionChanged pre Items
            PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
        }

        #region IClearFiltersHandler members.

        public void OnClearFilters()
        {
        }

        #endregion // IClearFiltersHandler members.

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            if (DataContext != null)
            {
                // Direct cast: the DataContext is expected to be a GlassPickerViewModel whenever
                // it is set.
                var viewModel = (GlassPickerViewModel)DataContext;
                // Both counts come from the grid's Items, so the view model mirrors what the grid
                // reports after every change.
                viewModel.DisplayedResults = PickerViewGridView.Items.Count;
                viewModel.TotalResults = PickerViewGridView.Items.TotalItemCount;
            }
        }

        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferring to ContextIdle runs the restore only after pending layout and binding
            // work, so the loaded layout is applied to a fully built grid.
            Dispatcher.BeginInvoke(() =>
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);
                try
                {
                    layoutService.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
                }
                catch (Exception ex)
                {
                    // A layout that fails to load is logged and the grid keeps its default
                    // columns.
                    _errorLogger.Catch(ex, false);
                }
            }, DispatcherPriority.ContextIdle);
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves on every unload, so the next load restores the columns as the user last left
            // them.
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }

        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // Cancelled edits, edits whose old and new data are the same object, and edits with no
            // view model are ignored.
            if (args.EditAction != GridViewEditAction.Commit)
            {
                return;
            }

            if (args.OldData == args.NewData)
            {
                return;
            }

            if (DataContext == null)
            {
                return;
            }

            var viewModel = ((GlassPickerViewModel)DataContext);
            // The cell's DataContext is the whole row item, so the entire row is saved, not just
            // the edited value.
            viewModel.SaveCommand.Execute(args.Cell.DataContext);
        }

        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            if (sender is RadGridView)
            {
                // Builds the search control's filter against this view's grid, only when the event
                // comes from a RadGridView.
                SearchControl.CreateFilterDescriptor(PickerViewGridView);
            }
        }

        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            // Prefers Contains for text-style matching and falls back to IsEqualTo for columns
            // that don't offer it; otherwise the grid's default stays.
            if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.Contains))
            {
                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.Contains;
            }
            else if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.IsEqualTo;
            }
        }

        private void PickerViewGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }

            var viewModel = (GlassPickerViewModel)DataContext;

            // Select returns and Delete removes the view model's list, so it is refilled from the
            // grid's selection.
            viewModel.SelectedItems.Clear();
            foreach (var item in PickerViewGridView.SelectedItems.OfType<GlassProductWrapper>())
                viewModel.SelectedItems.Add(item);

            // Ensure the selected item within the ItemsSource is set as the current item - so it shows the row indicator etc.
            if (viewModel.SelectedItem != null)
            {
                // The index is taken from the grid's Items, which follow its sorting and
                // filtering, not from the view model's source list.
                var index = PickerViewGridView.Items.IndexOf(viewModel.SelectedItem);

                PickerViewGridView.Items.MoveCurrentToPosition(index);

                PickerViewGridView.ScrollIntoView(PickerViewGridView.Items.CurrentItem);
            }
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (DataContext == null)
            {
                return;
            }

            if (e.OldValue == e.NewValue)
            {
                return;
            }

            if (sender is ColorPicker colorPicker)
            {
                // Changes that arrive while the user is neither focused on nor hovering over the
                // picker, such as values set through bindings, are not saved.
                if (!colorPicker.IsKeyboardFocusWithin && !colorPicker.IsMouseOver)
                {
                    return;
                }

                if (colorPicker.DataContext is GlassProductWrapper glassProductWrapper &&
                    DataContext is GlassPickerViewModel viewModel)
                {
                    // Passes the row wrapper bound to the picker to SaveCommand.
                    viewModel.SaveCommand.Execute(glassProductWrapper);

                    // Move focus from the color picker to keep keyboard input - clears the tooltip hint in the color picker control.
                    colorPicker.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void ClearColor_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // The button's Tag carries the row wrapper whose color is cleared.
                if (button.Tag is GlassProductWrapper glassProductWrapper)
                {
                    // Clearing to null removes the color entirely, then the row is saved like any
                    // other color change.
                    glassProductWrapper.DisplayColor = null;

                    if (DataContext is GlassPickerViewModel viewModel)
                    {
                        viewModel.SaveCommand.Execute(glassProductWrapper);
                    }
                }
            }
        }
    }
}
