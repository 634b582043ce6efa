/*
 * Code-behind for a picker view that shows framing system rows in a Telerik RadGridView and drives
 * its filtering, layout persistence and edits. The constructor wires grid and view-model events.
 * Grid load restores the saved layout at ContextIdle priority, and unload saves column visibility,
 * order and layout under one shared base name. Once the view model's item list first becomes
 * non-empty, toggle buttons are built from distinct category, joinery, glazing, profile and series
 * values, and each click toggles its value in the matching column's distinct filter. A part-number
 * search box feeds one long-lived filter descriptor, and OnClearFilters resets every filter back
 * to its loaded state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Models;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Behaviors;
using CalvaVex.MVVM;
using CalvaVex.MVVM.IO;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public partial class FramingSystemsPickerView : UserControl, IClearFiltersHandler
    {
        /// <summary>
        /// Shared base name for the layout file and the header context menu's saved column
        /// settings; loading and saving must use the same value or the saved layout is not found.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "FramingSystemsPickerView";
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// One instance lives as long as the control. It is added on grid load and re-added after
        /// OnClearFilters clears the collection. The search is cleared by setting Value to
        /// UnsetValue rather than by removing the descriptor.
        /// </summary>
        private readonly PartNumbersSearchFilterDescriptor _partNumberFilterDescriptor = new PartNumbersSearchFilterDescriptor("PartNumbersSearchText");

        public FramingSystemsPickerView(IFileService fileService, IErrorLogger errorLogger)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            // InitializeComponent must run before the named elements and DataContext are touched.
            // The cast below needs the XAML to supply a FramingSystemsPickerViewModel: a null
            // DataContext makes the next line throw NullReferenceException, and another type
            // throws InvalidCastException.
            InitializeComponent();
            Unloaded += Control_Unloaded;
            PickerViewGridView.Loaded += GridView_Loaded;
            // Keeps the view model's result counters in step with the grid's item view.
            PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;

            var vm = (FramingSystemsPickerViewModel)DataContext;
            vm.PropertyChanged += OnViewModelPropertyChanged;
            // ItemsCollectionChanged detaches itself after its first non-empty call, so the
            // quick-filter buttons are built only once.
            vm.Items.CollectionChanged += ItemsCollectionChanged;
        }

        /// <summary>
        /// Runs on each change raised by the grid's item collection. It copies Items.Count into
        /// DisplayedResults and Items.TotalItemCount into TotalResults, so the view model's
        /// counters follow whatever the grid currently reports.
        /// </summary>
        private void OnCollectionChanged(object sender, EventArgs e)
        {
            if (DataContext != null)
            {
                var vm = (FramingSystemsPickerViewModel)DataContext;
                vm.DisplayedResults = PickerViewGridView.Items.Count;
                vm.TotalResults = PickerViewGridView.Items.TotalItemCount;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DataContext == null) return;
            var vm = (FramingSystemsPickerViewModel)DataContext;
        }

        /// <summary>
        /// Makes the given row the grid's current item and scrolls to it. For a row not in the
        /// view, IndexOf gives -1, and MoveCurrentToPosition(-1) moves before the first item and
        /// returns false, so nothing scrolls. Any exception is logged rather than rethrown.
        /// </summary>
        private void ScrollIntoLastElement(FramingSystemRowWrapper SelectedItem)
        {
            try
            {
                var index = PickerViewGridView.Items.IndexOf(SelectedItem);
                bool success = PickerViewGridView.Items.MoveCurrentToPosition(index);
                var currentItem = PickerViewGridView.Items.CurrentItem;
                if (success && currentItem != null)
                {
                    PickerViewGridView.ScrollIntoView(currentItem);
                }
            }
            catch (Exception e)
            {
                _errorLogger.Log(e);
            }
        }

        /// <summary>
        /// Only committed edits that changed the cell reach the save command: a cancelled edit, or
        /// one where OldData == NewData, returns early.
        /// </summary>
        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            if (DataContext == null)
                return;

            if (args.EditAction == GridViewEditAction.Cancel)
                return;

            if (args.OldData == args.NewData)
                return;

            // The cell's DataContext is the row wrapper, so the whole row is passed to
            // SaveCommand, not just the edited value.
            var wrapper = (FramingSystemRowWrapper)args.Cell.DataContext;

            ((FramingSystemsPickerViewModel)DataContext).SaveCommand.Execute(wrapper);
        }

        /// <summary>
        /// Order matters: the search control's descriptor is created first, then the part-number
        /// descriptor is added, and only then is the header menu set up with the saved column
        /// settings. A failure at any step is reported through Catch2 and skips the remaining
        /// steps.
        /// </summary>
        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            try
            {
                SearchControl.CreateFilterDescriptor(PickerViewGridView);
                PickerViewGridView.FilterDescriptors.Add(_partNumberFilterDescriptor);
                HeaderContextMenuInitializer.Initialize(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exc)
            {
                _errorLogger.Catch2(exc, true);
            }
        }

        /// <summary>
        /// Text-like columns default to Contains, and others fall back to IsEqualTo when offered.
        /// If neither operator is available, the grid's own default is left unchanged.
        /// </summary>
        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            if (args.AvailableOperators.Contains(FilterOperator.Contains))
            {
                args.DefaultOperator1 = FilterOperator.Contains;
            }
            else if (args.AvailableOperators.Contains(FilterOperator.IsEqualTo))
            {
                args.DefaultOperator1 = FilterOperator.IsEqualTo;
            }
        }

        private void OpenPartSearch_Click(object sender, RoutedEventArgs e)
        {
            PartSearchToggleButton.Visibility = Visibility.Collapsed;
            PartSearchPanel.Visibility = Visibility.Visible;
            PartNumberSearchBox.Focus();
        }

        private void ClosePartSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text to empty also fires PartNumberSearchBox_TextChanged. The direct
            // assignment below resets the descriptor even when the text was already empty and no
            // event fires.
            PartNumberSearchBox.Text = string.Empty;
            _partNumberFilterDescriptor.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            PartSearchPanel.Visibility = Visibility.Collapsed;
            PartSearchToggleButton.Visibility = Visibility.Visible;
        }

        private void PartNumberSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchText = PartNumberSearchBox.Text;
            // Blank or whitespace-only input such as "  " counts as no search and unsets the
            // filter, so it never matches against spaces.
            _partNumberFilterDescriptor.Value = string.IsNullOrWhiteSpace(searchText)
                ? OperatorValueFilterDescriptorBase.UnsetValue : searchText;
        }

        /// <summary>
        /// Each save has its own try block, so a failure saving visibility does not stop the column
        /// order or layout from being saved. The layout save reports through Catch instead of
        /// Catch2.
        /// </summary>
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsVisibilities(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exc)
            {
                _errorLogger.Catch2(exc, true);
            }

            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsOrder(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exc)
            {
                _errorLogger.Catch2(exc, true);
            }

            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exc)
            {
                _errorLogger.Catch(exc);
            }
        }

        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to ContextIdle so the saved layout is applied after the grid has finished
            // loading. Any exception while loading is discarded without logging, and the grid
            // stays as it is.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);
                try
                {
                    layoutService.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Uses the view model's SelectedItem, not the event arguments, to pick the row that
        /// becomes current and is scrolled into view.
        /// </summary>
        private void PickerViewGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (DataContext == null) return;
            var vm = (FramingSystemsPickerViewModel)DataContext;

            if (vm.SelectedItem != null)
            {
                var index = PickerViewGridView.Items.IndexOf(vm.SelectedItem);
                PickerViewGridView.Items.MoveCurrentToPosition(index);
                PickerViewGridView.ScrollIntoView(PickerViewGridView.Items.CurrentItem);
            }
        }

        /// <summary>
        /// Changes that leave the list empty keep the handler attached. The first change with items
        /// detaches it before building, so later additions or reloads never add buttons a second
        /// time.
        /// </summary>
        private void ItemsCollectionChanged(object sender, EventArgs e)
        {
            var vm = DataContext as FramingSystemsPickerViewModel;
            if (vm == null)
                return;
            if (vm.Items.Count == 0)
                return;
            vm.Items.CollectionChanged -= ItemsCollectionChanged;

            BuildQuickFilterButtons(vm);
        }

        /// <summary>
        /// Each group panel gets one button per distinct value of one column. Category buttons show
        /// the enum's Description but keep the enum value in Tag, and that value is what goes into
        /// the distinct filter. Blank joinery and glazing values get no button.
        /// </summary>
        private void BuildQuickFilterButtons(FramingSystemsPickerViewModel viewModel)
        {
            var categories = viewModel.Items.Select(i => i.Category).Distinct().ToList();
            foreach (var c in categories)
            {
                CategoryGroupPanel.Children.Add(CreateToggleButton(c, GetEnumDescription(c),
                    CategoryRadioButtonChecked));
            }

            var joineries = viewModel.Items.Select(i => i.Joinery).Where(j => !string.IsNullOrWhiteSpace(j)).Distinct().ToList();
            foreach (var j in joineries)
            {
                JoineryGroupPanel.Children.Add(CreateToggleButton(j, j, JoineryRadioButtonChecked));
            }

            var glazings = viewModel.Items.Select(i => i.GlazingMethod).Where(g => !string.IsNullOrWhiteSpace(g)).Distinct().ToList();
            foreach (var g in glazings)
            {
                GlazingGroupPanel.Children.Add(CreateToggleButton(g, g, GlazingRadioButtonChecked));
            }

            // Only positive profiles are kept, in ascending order. For example, profiles 70, 0, 58
            // and 70 give buttons 58 and 70. The value is stored as a float in Content, where
            // SetFilterFloat reads it back.
            var profiles = viewModel.Items.Select(i => i.Profile).Where(p => p > 0).OrderBy(p => p).Distinct().ToList();
            foreach (var p in profiles)
            {
                ProfileGroupPanel.Children.Add(CreateFloatToggleButton((float)p, ProfileRadioButtonChecked));
            }

            BuildSeriesButtons(viewModel);
        }

        /// <summary>
        /// A series found on more than one item gets its own button, in sorted order. Series found
        /// on exactly one item share a single "Other" button whose Tag holds the list. For example,
        /// series A, A, B and C give a button "A" and an "Other" button for B and C.
        /// </summary>
        private void BuildSeriesButtons(FramingSystemsPickerViewModel viewModel)
        {
            var seriesGroups = viewModel.Items
                .Select(i => i.Series)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .GroupBy(s => s)
                .OrderBy(g => g.Key)
                .ToList();

            var singles = new List<object>();
            foreach (var group in seriesGroups)
            {
                if (group.Count() > 1)
                {
                    SeriesGroupPanel.Children.Add(CreateToggleButton(group.Key, group.Key,
                        SeriesRadioButtonChecked));
                }
                else
                {
                    singles.Add(group.Key);
                }
            }

            if (singles.Count > 0)
            {
                var otherButton = CreateToggleButton(singles, "Other", SeriesOtherRadioButtonChecked);
                SeriesGroupPanel.Children.Add(otherButton);
            }
        }

        /// <summary>
        /// Tag carries the filter value: a single value, or a list for the "Other" button. The
        /// handler is attached to Click and sets IsChecked itself from the filter state, so the
        /// button shows whether its value is currently filtered.
        /// </summary>
        private static RadToggleButton CreateToggleButton(object filterValue, string display, RoutedEventHandler checkedHandler)
        {
            var button = new RadToggleButton
            {
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = display,
                Tag = filterValue,
            };
            button.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            button.Click += checkedHandler;
            return button;
        }

        /// <summary>
        /// Holds the value only in Content and leaves Tag unset; SetFilterFloat reads Content back
        /// as float?.
        /// </summary>
        private static RadToggleButton CreateFloatToggleButton(float distinctValue, RoutedEventHandler checkedHandler)
        {
            var button = new RadToggleButton
            {
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = distinctValue,
            };
            button.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            button.Click += checkedHandler;
            return button;
        }

        /// <summary>
        /// The string indexes PickerViewGridView.Columns and must match a column there; if no
        /// column matches, the lookup fails.
        /// </summary>
        private void CategoryRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadToggleButton;
            if (radioButton != null)
                ToggleDistinctFilter("Category", radioButton.Tag, radioButton);
        }

        private void JoineryRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadToggleButton;
            // Joinery values are filtered on the "Frame Type" column.
            if (radioButton != null)
                ToggleDistinctFilter("Frame Type", radioButton.Tag, radioButton);
        }

        private void GlazingRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadToggleButton;
            if (radioButton != null)
                ToggleDistinctFilter("Glazing Method", radioButton.Tag, radioButton);
        }

        private void ProfileRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadToggleButton;
            if (radioButton != null)
                SetFilterFloat("Profile", radioButton);
        }

        private void SeriesRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadToggleButton;
            if (radioButton != null)
                ToggleDistinctFilter("Series", radioButton.Tag, radioButton);
        }

        private void SeriesOtherRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadToggleButton;
            if (radioButton != null)
            {
                // Tag is the list of single-use series set by BuildSeriesButtons; any other Tag
                // makes the click do nothing.
                var singles = radioButton.Tag as IEnumerable<object>;
                if (singles != null)
                    ToggleDistinctFilterMany("Series", singles, radioButton);
            }
        }

        /// <summary>
        /// Adds the value to the column's distinct filter when it is absent and removes it when
        /// present, then sets the button to match. Notifications are suspended so the change is
        /// applied as one update, and the finally block resumes them even when an error is logged.
        /// </summary>
        private void ToggleDistinctFilter(string columnName, object value, ToggleButton button)
        {
            var fd = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;
            fd.SuspendNotifications();
            try
            {
                if (fd.DistinctFilter.DistinctValues.Contains(value))
                {
                    fd.DistinctFilter.RemoveDistinctValue(value);
                    button.IsChecked = false;
                }
                else
                {
                    fd.DistinctFilter.AddDistinctValue(value);
                    button.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
            finally
            {
                fd.ResumeNotifications();
            }
        }

        /// <summary>
        /// Treats the list as one switch. If every value is already filtered, all of them are
        /// removed. Otherwise only the missing ones are added. For example, with B already filtered
        /// and the list [B, C], only C is added and the button becomes checked.
        /// </summary>
        private void ToggleDistinctFilterMany(string columnName, IEnumerable<object> values, ToggleButton button)
        {
            var fd = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;
            fd.SuspendNotifications();
            try
            {
                var list = values.ToList();
                if (list.All(v => fd.DistinctFilter.DistinctValues.Contains(v)))
                {
                    foreach (var v in list)
                        fd.DistinctFilter.RemoveDistinctValue(v);
                    button.IsChecked = false;
                }
                else
                {
                    foreach (var v in list)
                    {
                        if (!fd.DistinctFilter.DistinctValues.Contains(v))
                            fd.DistinctFilter.AddDistinctValue(v);
                    }
                    button.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
            finally
            {
                fd.ResumeNotifications();
            }
        }

        /// <summary>
        /// The value comes from the button's Content as a float, and a non-float Content returns
        /// early. That return sits inside the try, so the finally block still resumes
        /// notifications.
        /// </summary>
        private void SetFilterFloat(string columnName, ToggleButton checkedRadioButton)
        {
            var fd = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;
            fd.SuspendNotifications();
            try
            {
                var distinctValue = checkedRadioButton.Content as float?;
                if (distinctValue == null)
                    return;

                if (fd.DistinctFilter.DistinctValues.Contains(distinctValue))
                {
                    fd.DistinctFilter.RemoveDistinctValue(distinctValue);
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    fd.DistinctFilter.AddDistinctValue(distinctValue);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
            finally
            {
                fd.ResumeNotifications();
            }
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            OnClearFilters();
        }

        /// <summary>
        /// Clearing FilterDescriptors also removes the search and part-number descriptors, so both
        /// are set up again in the same order as OnGridViewLoaded. This leaves the grid, the search
        /// box and the panel as they were after load, with every quick-filter button unchecked.
        /// </summary>
        public void OnClearFilters()
        {
            PickerViewGridView.FilterDescriptors.Clear();
            foreach (var column in PickerViewGridView.Columns)
            {
                column.ColumnFilterDescriptor.Clear();
            }
            SearchControl.CreateFilterDescriptor(PickerViewGridView);

            PartNumberSearchBox.Text = string.Empty;
            _partNumberFilterDescriptor.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            PickerViewGridView.FilterDescriptors.Add(_partNumberFilterDescriptor);

            PartSearchPanel.Visibility = Visibility.Collapsed;
            PartSearchToggleButton.Visibility = Visibility.Visible;

            UncheckAllButtonsInPanel(QuickFilterPanel);
        }

        /// <summary>
        /// Descends only through Panel children. Buttons inside other kinds of container are not
        /// reached and keep their checked state.
        /// </summary>
        private static void UncheckAllButtonsInPanel(Panel panel)
        {
            foreach (var child in panel.Children)
            {
                var button = child as RadToggleButton;
                if (button != null)
                    button.IsChecked = false;
                else if (child is Panel nestedPanel)
                    UncheckAllButtonsInPanel(nestedPanel);
            }
        }

        /// <summary>
        /// Uses the enum member's DescriptionAttribute when present and otherwise its name. A value
        /// that matches no single member, such as a combined or undefined value, gives no field, so
        /// ToString is returned as is.
        /// </summary>
        private static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attr = field?.GetCustomAttribute<DescriptionAttribute>();
            return attr?.Description ?? value.ToString();
        }
    }
}
