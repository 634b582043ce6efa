/*
 * Shows a Telerik grid of entrance rows. The grid's layout is restored once it has loaded and
 * saved when the control unloads, and column visibilities and order are also saved on unload. The
 * view model is taken from DataContext. Each change to the grid's item collection writes the
 * displayed and total counts back to it. The first change that finds data builds the width, height
 * and frame-type quick filter buttons, and they are never rebuilt. Each toggle button adds its
 * value to, or removes it from, the matching column's distinct filter. Handing buttons are rebuilt
 * whenever the view model's handing convention changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CalvaVex.MVVM.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances
{
    #region ENTRANCES_LIST_VIEW_CLASS

    public partial class EntrancesListView : UserControl, IClearFiltersHandler
    {
        #region MEMBERS_DEFINITION

        /// <summary>
        /// Base name shared by layout load and save and by the header context menu calls, so all of
        /// them read and write the settings of this grid under one key.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "EntrancesListView";

        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// Makes BuildQuickFilterButtons run at most once per view instance; without it every later
        /// collection change would append duplicate buttons to the panels.
        /// </summary>
        private bool _quickFiltersBuilt;

        #endregion // MEMBERS_DEFINITION.

        /// <summary>
        /// DataContext is cast right after InitializeComponent, so it must already be an
        /// EntrancesListViewModel at that point, or subscribing to PropertyChanged fails and the
        /// view cannot be built.
        /// </summary>
        public EntrancesListView(IFileService fileService, IErrorLogger errorLogger)
        {
            InitializeComponent();
            _fileService = fileService;
            _errorLogger = errorLogger;
            Unloaded += Control_Unloaded;
            PickerViewGridView.Loaded += GridView_Loaded;
            PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
            ((EntrancesListViewModel)DataContext).PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Copies the grid's Count and TotalItemCount into DisplayedResults and TotalResults on
        /// every change. The quick filter buttons are built from viewModel.Items rather than the
        /// grid's filtered items, so they list every value in the data. If the first change arrives
        /// while Items is empty, the flag stays false and a later non-empty change builds them.
        /// </summary>
        private void OnCollectionChanged(object sender, EventArgs e)
        {
            if (DataContext != null)
            {
                var viewModel = (EntrancesListViewModel)DataContext;
                viewModel.DisplayedResults = PickerViewGridView.Items.Count;
                viewModel.TotalResults = PickerViewGridView.Items.TotalItemCount;

                // Build quick filter buttons once data is available
                if (!_quickFiltersBuilt && viewModel.Items.Count > 0)
                {
                    _quickFiltersBuilt = true;
                    BuildQuickFilterButtons(viewModel);
                }
            }
        }

        /// <summary>
        /// Handles only two properties. The when guard skips scrolling when the selection is
        /// cleared to null.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (DataContext == null) return;

            var viewModel = (EntrancesListViewModel)DataContext;
            switch (e.PropertyName)
            {
                case nameof(viewModel.SelectedItem)  when viewModel.SelectedItem is not null:
                    ScrollIntoLastElement(viewModel.SelectedItem);
                    break;

                // Rebuilds the handing buttons from scratch so they match the new convention.
                case nameof(viewModel.HandingConvention):
                    ConfigureHandingFilter();
                    break;
            }
        }

        /// <summary>
        /// Finds the row's position in the grid's current view and makes it the current item. It
        /// scrolls only when that move succeeded. A row hidden by a filter gives IndexOf -1, the
        /// move fails, and nothing scrolls. Errors are logged and not rethrown.
        /// </summary>
        private void ScrollIntoLastElement(EntranceDataRow SelectedItem)
        {
            try
            {
                var itemIndex = PickerViewGridView.Items.IndexOf(SelectedItem);
                var moveCurrentSucceeded = PickerViewGridView.Items.MoveCurrentToPosition(itemIndex);
                var item = PickerViewGridView.Items.CurrentItem;
                if (moveCurrentSucceeded && item is not null)
                {
                    PickerViewGridView.ScrollIntoView(item);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex, null);
            }
        }

        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Work is posted at ContextIdle, so it runs after the dispatcher has finished its
            // higher-priority work, such as layout and rendering of the grid.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);

                // The layout restore has its own try block, so a failed restore still lets
                // ConfigureHandingFilter run below.
                try
                {
                    // Restore previous layout.
                    layoutService.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch(ex, false);
                }

                // Configure custom UI components.
                ConfigureHandingFilter();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new service is created for each save and load; no layout state is kept on this
            // control between them.
            var layoutService = new GridLayoutService(_fileService, _errorLogger);

            // Save Telerik Grid current Layout.
            try
            {
                layoutService.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        } // End Control_Unloaded routine.
        /// <summary>
        /// Attaches the search control's filter descriptor to the grid and sets up the header
        /// context menu under the same base name as the layout. A failure in either call is logged
        /// instead of thrown.
        /// </summary>
        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            // Configurar la búsqueda fulltext una vez que la grilla esté lista.
            try
            {
                SearchControl.CreateFilterDescriptor(PickerViewGridView);
                HeaderContextMenuInitializer.Initialize(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }
        private void ClearFilterButton_Click(object sender, RoutedEventArgs e) => OnClearFilters();

        /// <summary>
        /// Buttons anywhere under QuickFilterPanel are unchecked even when DataContext is not the
        /// view model. The column filters themselves are left to ClearFilterCommand, which the
        /// null-conditional call skips in that case.
        /// </summary>
        public void OnClearFilters()
        {
            UncheckAllButtonsInPanel(QuickFilterPanel);

            // Call the command in the ViewModel
            (DataContext as EntrancesListViewModel)?.ClearFilterCommand.Execute();
        }

        /// <summary>
        /// Only committed edits whose old and new data are different objects trigger a save. The
        /// whole row, taken from the cell's DataContext, is passed to SaveCommand rather than just
        /// the edited value.
        /// </summary>
        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            // Save the row when the user has changed something in any cell.
            // The command is executed when the data is confirmed (edit ended) AND the new data is different from the old one (to avoid unnecessary saves when the user focus is lost without changes).
            if (args.EditAction != GridViewEditAction.Commit || ReferenceEquals(args.OldData, args.NewData)) return;

            ((EntrancesListViewModel)DataContext).SaveCommand.Execute((EntranceDataRow)args.Cell.DataContext);
        } // End OnCellEditEnded routine.
        /// <summary>
        /// Contains is preferred whenever the column offers it, and IsEqualTo is the fallback. A
        /// column that offers neither keeps its own default.
        /// </summary>
        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            // Asignar un operador predeterminado según el tipo de propiedad.
            // Para textos largos
            if (args.AvailableOperators.Contains(FilterOperator.Contains))
            {
                args.DefaultOperator1 = FilterOperator.Contains;
            }
            // Para números y IDs
            else if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = FilterOperator.IsEqualTo;
            }
        } // End OnFilterOperatorsLoading routine.
        /// <summary>
        /// When the user control is unloaded, save the GridView selected columns.
        /// </summary>
        /// <param name="sender">Represents the sender object that triggers the Event.</param>
        /// <param name="e">Represents the Event arguments.</param>
        private void EntrancesListView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Save current grid column's visibility.
            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsVisibilities(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }

            // Save grid column's display indexes.
            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsOrder(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        } // End EntrancesListView_OnUnloaded routine.

        /// <summary>
        /// Hides the static hinge controls and shows the handing panel, which is rebuilt on every
        /// call. Children.Clear drops the earlier buttons, so calls made on load and on each
        /// convention change do not stack them.
        /// </summary>
        private void ConfigureHandingFilter()
        {
            if (DataContext is not EntrancesListViewModel viewModel) return;

            var convention = viewModel.HandingConvention;

            // Collapse old static controls
            HandFilterLabel.Visibility = Visibility.Collapsed;
            HingeRadioButtonContainer.Visibility = Visibility.Collapsed;

            // Show dynamic handing section
            HandingFilterLabel.Visibility = Visibility.Visible;
            HandingGroupPanel.Visibility = Visibility.Visible;
            HandingGroupPanel.Children.Clear();

            // Generate both active and reverse handing options, deduplicated by acronym
            var options = DoorHanding.GetOptions(convention, false)
                .Concat(DoorHanding.GetOptions(convention, true))
                .GroupBy(o => o.Acronym)
                .Select(g => g.First());

            // If the resource is not found, template is null and the buttons keep their default
            // style.
            var template = HandingGroupPanel.TryFindResource("HandingFilterTileStyle") as Style;
            foreach (var option in options)
            {
                var btn = new RadToggleButton
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Content = option.Acronym,
                    Tag = option,
                    Style = template
                };
                btn.Click += HandingRadioButtonChecked;
                HandingGroupPanel.Children.Add(btn);
            }
        }

        /// <summary>
        /// Filters the Handing column by the button's Content, the acronym, not by the option
        /// object kept in Tag.
        /// </summary>
        private void HandingRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton button)
                ToggleDistinctFilter("Handing", button.Content, button);
        }

        /// <summary>
        /// Widths and heights of zero or below are skipped, and the rest are sorted ascending. Each
        /// value is cast to float so that Content is a float, which SetFilterFloat needs; a width
        /// of 900 becomes Content 900f. Frame types skip null or blank values and keep the order in
        /// which they first appear.
        /// </summary>
        private void BuildQuickFilterButtons(EntrancesListViewModel viewModel)
        {
            // Width quick filter buttons
            var widths = viewModel.Items.Select(i => i.Width).Where(w => w > 0).Distinct().OrderBy(w => w);
            foreach (var width in widths)
            {
                var button = CreateFloatToggleButton((float)width, WidthRadioButtonChecked);
                WidthGroupPanel.Children.Add(button);
            }

            // Height quick filter buttons
            var heights = viewModel.Items.Select(i => i.Height).Where(h => h > 0).Distinct().OrderBy(h => h);
            foreach (var height in heights)
            {
                var button = CreateFloatToggleButton((float)height, HeightRadioButtonChecked);
                HeightGroupPanel.Children.Add(button);
            }

            // FrameType quick filter buttons
            var frameTypes = viewModel.Items.Select(i => i.FrameType).Where(f => !string.IsNullOrWhiteSpace(f)).Distinct();
            foreach (var frameType in frameTypes)
            {
                var button = CreateToggleButton(frameType, frameType, FrameTypeRadioButtonChecked);
                FrameTypeGroupPanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Keeps the filter value in Tag, apart from the display text in Content, so the two can
        /// differ. Click is used rather than Checked, so the handler runs on each press.
        /// </summary>
        private static RadToggleButton CreateToggleButton(object filterValue, string display, RoutedEventHandler checkedHandler)
        {
            var button = new RadToggleButton
            {
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = display,
                Tag = filterValue
            };
            button.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            button.Click += checkedHandler;
            return button;
        }

        /// <summary>
        /// Stores the value only in Content, and SetFilterFloat reads it back from there with a
        /// float pattern match.
        /// </summary>
        private static RadToggleButton CreateFloatToggleButton(float distinctValue, RoutedEventHandler checkedHandler)
        {
            var button = new RadToggleButton
            {
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = distinctValue
            };
            button.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            button.Click += checkedHandler;
            return button;
        }

        /// <summary>
        /// Targets the "Hand" column, unlike the dynamic handing buttons, which target "Handing".
        /// </summary>
        private void HingeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton button)
                ToggleDistinctFilter("Hand", button.Content, button);
        }

        /// <summary>
        /// Uses Tag, the raw frame type, as the filter value.
        /// </summary>
        private void FrameTypeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton button)
                ToggleDistinctFilter("FrameType", button.Tag, button);
        }

        private void WidthRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton button)
                SetFilterFloat("Width", button);
        }

        private void HeightRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton button)
                SetFilterFloat("Height", button);
        }

        /// <summary>
        /// Whether the value is in the column's distinct values decides the new state, and
        /// IsChecked is set to match it, overriding the toggle the button made on its own click.
        /// For example, a first click on "LH" adds it and checks the button, and a second click
        /// removes it and unchecks it. Notifications are suspended so the change is announced once,
        /// and they are resumed in finally even on failure.
        /// </summary>
        private void ToggleDistinctFilter(string columnName, object value, ToggleButton button)
        {
            // Get the column filter descriptor
            var filter = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;

            // Evitar eventos innecesarios.
            filter.SuspendNotifications();
            try
            {
                if (filter.DistinctFilter.DistinctValues.Contains(value))
                {
                    filter.DistinctFilter.RemoveDistinctValue(value);
                    button.IsChecked = false;
                }
                else
                {
                    filter.DistinctFilter.AddDistinctValue(value);
                    button.IsChecked = true;
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true, null);
            }
            finally
            {
                filter.ResumeNotifications();
            }
        }

        private void SetFilterFloat(string columnName, ToggleButton checkedRadioButton)
        {
            // Get the column filter descriptor
            var filter = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;

            // Evitar eventos innecesarios
            filter.SuspendNotifications();
            try
            {
                // If Content is not a float, nothing changes, and finally still resumes
                // notifications.
                if (checkedRadioButton.Content is not float distinctFloat)
                {
                    return;
                }

                if (filter.DistinctFilter.DistinctValues.Contains(distinctFloat))
                {
                    filter.DistinctFilter.RemoveDistinctValue(distinctFloat);
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    filter.DistinctFilter.AddDistinctValue(distinctFloat);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch2(e, true, null);
            }
            finally
            {
                filter.ResumeNotifications();
            }
        }

        /// <summary>
        /// Recurses into nested panels at any depth, so buttons inside group panels are reached.
        /// Children that are neither toggle buttons nor panels are ignored.
        /// </summary>
        private static void UncheckAllButtonsInPanel(Panel panel)
        {
            foreach (var child in panel.Children)
            {
                switch (child)
                {
                    case RadToggleButton button:
                        button.IsChecked = false;
                        break;

                    case Panel innerPanel:
                        UncheckAllButtonsInPanel(innerPanel);
                        break;
                }
            }
        }
    }

    #endregion // ENTRANCES_LIST_VIEW_CLASS
}
