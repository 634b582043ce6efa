/*
 * Backs a picker view whose grid of door-frame rows can be narrowed by quick-filter toggle
 * buttons, a free-text search, a part-number search and the grid's own column filters. The
 * quick-filter buttons for width, height and profile are built from the loaded rows. Handing
 * buttons are rebuilt from the view model's handing convention. Each button click adds or removes
 * one distinct value on a grid column's filter descriptor. After the first data load, the view
 * model's initial filter pre-checks matching buttons. The grid layout is restored on load and
 * saved on unload through GridLayoutService, keyed by LAYOUT_FILE_BASENAME.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Controls;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.UI;
using CalvaVex.MVVM.IO;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    /// <summary>
    /// Door-frame (Frame Types) view: filterable grid, quick-filter side panel, full-text and per-part
    /// search, grid layout persistence, and clear-filters support.
    /// </summary>
    public partial class DoorFramesPickerView : UserControl, IClearFiltersHandler
    {
        // Base file name under which the grid layout is saved.
        private const string LAYOUT_FILE_BASENAME = "DoorFramesPickerView";
        /// <summary>
        /// Set only while SystemsGrid_DataLoaded applies the initial filter, so that SetFilter and
        /// SetFilterString return at once instead of toggling filters. SetFilterFloat does not
        /// check it.
        /// </summary>
        private bool isFilterInitializing = false;
        /// <summary>
        /// True when the quick-filter host starts collapsed; the initial filter is then not
        /// applied, either by SystemsGrid_DataLoaded or by ViewModel_PropertyChanged.
        /// </summary>
        private bool _skipOpeningFilters;
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IAppService _appService;

        // "Part Nos" search filter - re-added to the grid whenever the filters are cleared.
        private readonly PartNumbersSearchFilterDescriptor _partNumberFilterDescriptor = new PartNumbersSearchFilterDescriptor("PartNumbersSearchText");

        /// <summary>
        /// Maps quick-filter button text to the FrameType column's enum value.
        /// SelectButtonInQuickFilter also uses it to turn button text back into an enum name, so
        /// every frame-style button's text must be a key here.
        /// </summary>
        private Dictionary<string, DoorFrameType> FrameStyleMapping = new Dictionary<string, DoorFrameType>
        {
            { "Up & Over (No Transom)", DoorFrameType.FrameWithoutTransom },
            { "H Frame (w/o Transom Header)", DoorFrameType.FrameWithoutTransomHeader },
            { "Transom (w/ Transom Header)", DoorFrameType.FrameWithTransomHeader },
            { "Subframe", DoorFrameType.Subframe },
        };

        /// <summary>
        /// Maps closure button text to the ClosureType column's value; SetFilter looks the text up
        /// by exact key.
        /// </summary>
        private Dictionary<string, ClosureType> ClosureStyleMapping = new Dictionary<string, ClosureType>
        {
            { "Surface Mount", ClosureType.OverheadSurfaceMount },
            { "Overhead Concealed", ClosureType.OverheadConcealed },
            { "Bottom Concealed", ClosureType.BottomConcealed },
            { "Other", ClosureType.Other },
        };

        /// <summary>
        /// Maps pivot button text to the PivotType column's value.
        /// </summary>
        private Dictionary<string, Pivot> PivotStyleMapping = new Dictionary<string, Pivot>
        {
            { "Offset", Pivot.Offset },
            { "Center", Pivot.Center },
            { "Butt Hung", Pivot.ButtHung },
            { "Continuous Gear", Pivot.ContinuousGear },
            { "Other", Pivot.Other },
        };

        /// <summary>
        /// Maps hinge button text to the DoorHand column's value.
        /// </summary>
        private Dictionary<string, Hand> HingeStyleMapping = new Dictionary<string, Hand>
        {
            { "Left", Hand.Left },
            { "Right", Hand.Right },
            { "Pair", Hand.Pair },
            { "Other", Hand.Other },
        };

        /// <summary>
        /// Initializes the view, wires the view-model, and applies the default side-panel state.
        /// </summary>
        /// <param name="fileService">File service used for grid layout persistence.</param>
        /// <param name="errorLogger">Central error logger.</param>
        /// <param name="appService">Application state service (active elevation / framing system).</param>
        public DoorFramesPickerView(IFileService fileService, IErrorLogger errorLogger, IAppService appService)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            _appService = appService;
            // InitializeComponent must run before the named controls and DataContext below are
            // touched; the cast expects the XAML to have set a DoorFramesPickerViewModel as
            // DataContext.
            InitializeComponent();

            if (QuickFilterHost.IsCollapsed)
                _skipOpeningFilters = true;

            // PropertyChanged gets two handlers: one reacts to InitialFilter, the other to
            // SelectedItem and HandingConvention. ItemsCollectionChanged builds the numeric quick
            // filters once rows arrive.
            var viewModel = (DoorFramesPickerViewModel)DataContext;
            viewModel.Items.CollectionChanged += ItemsCollectionChanged;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Unloaded += Control_Unloaded;
            SystemsGrid.Loaded += GridView_Loaded;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            SystemsGrid.Items.CollectionChanged += OnCollectionChanged;
        }

        // Recompute the "DisplayedResults" / "TotalResults" counters whenever the grid's items
        // collection changes.
        private void OnCollectionChanged(object sender, EventArgs e)
        {
            if (DataContext != null)
            {
                var viewModel = (DoorFramesPickerViewModel)DataContext;
                viewModel.DisplayedResults = SystemsGrid.Items.Count;
                // The displayed counter follows the grid's current filtering. The total counter
                // is read from the unfiltered source collection.
                viewModel.TotalResults = (viewModel.Items as ObservableCollection<DoorFramePickerRow>)?.Count ?? SystemsGrid.Items.TotalItemCount;
            }
        }

        // Reacts to view-model property changes: scroll to the selected row, or refresh the handing filter.
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            var viewModel = (DoorFramesPickerViewModel)DataContext;
            // A null SelectedItem is ignored, so clearing the selection never scrolls.
            if (e.PropertyName == nameof(viewModel.SelectedItem))
            {
                if (viewModel.SelectedItem != null)
                    ScrollIntoLastElement(viewModel.SelectedItem);
            }
            else if (e.PropertyName == nameof(viewModel.HandingConvention))
            {
                ConfigureHandingFilter();
            }
        }

        // Builds the Handing quick-filter buttons from the non-hinged and hand-hinged options of the active
        // handing convention, one per acronym. Hides the Hand group.
        private void ConfigureHandingFilter()
        {
            var viewModel = DataContext as DoorFramesPickerViewModel;
            if (viewModel == null)
                return;

            var conv = viewModel.HandingConvention;
            // The Hand group and the Handing group are alternatives: this always shows Handing and
            // hides Hand, so the DoorHand buttons are no longer reachable once this runs.
            HandFilterLabel.Visibility = Visibility.Collapsed;
            HingeRadioButtonContainer.Visibility = Visibility.Collapsed;
            HandingFilterLabel.Visibility = Visibility.Visible;
            HandingGroupPanel.Visibility = Visibility.Visible;
            // Clearing first lets a HandingConvention change replace the buttons instead of
            // appending to them.
            HandingGroupPanel.Children.Clear();

            // Non-pair options come first, so when an acronym appears in both lists the single
            // button's Tag holds the non-pair option. For example, acronyms L, R and L, LR give
            // three buttons: L, R and LR.
            var allHandingOptions = DoorHanding.GetOptions(conv, isPair: false)
                .Concat(DoorHanding.GetOptions(conv, isPair: true))
                .GroupBy(o => o.Acronym)
                .Select(g => g.First());

            // TryFindResource returns null when the style is missing; the buttons then get no
            // style rather than failing.
            var tileStyle = HandingGroupPanel.TryFindResource("HandingFilterTileStyle") as Style;
            foreach (var option in allHandingOptions)
            {
                var checkbox = new RadToggleButton
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Content = option.Acronym,
                    Tag = option,
                    Style = tileStyle
                };
                checkbox.Click += HandingRadioButtonChecked;
                HandingGroupPanel.Children.Add(checkbox);
            }
        }

        private void HandingRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilterString("Handing", checkedRadioButton);
            }
        }

        // Toggles a distinct-value filter on the given grid column.
        private void SetFilterString(string columnName, RadToggleButton checkedRadioButton)
        {
            // While the initial filter is being applied, clicks do not change filters.
            if (isFilterInitializing)
                return;

            Telerik.Windows.Controls.GridViewColumn column = SystemsGrid.Columns[columnName];
            IColumnFilterDescriptor descriptor = column.ColumnFilterDescriptor;
            // Notifications are suspended so the add or remove causes a single refilter on
            // ResumeNotifications. The finally block resumes them even on the early return or a
            // caught exception.
            descriptor.SuspendNotifications();
            try
            {

                var content = checkedRadioButton.Content as string;
                // Only string content is filtered. Handing buttons carry the acronym as their
                // content.
                if (content == null)
                    return;

                // Check if the value is already in the distinct values list
                if (descriptor.DistinctFilter.DistinctValues.Contains(content))
                {
                    descriptor.DistinctFilter.RemoveDistinctValue(content);
                    // IsChecked is set from the filter state, not from the click, so the button
                    // stays in step with the descriptor even if they had drifted apart.
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    descriptor.DistinctFilter.AddDistinctValue(content);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception)
            {
                // Any exception leaves the filter as it was; the finally block still resumes
                // notifications.
                return;
            }
            finally
            {
                descriptor.ResumeNotifications();
            }

        }

        // Scrolls the grid so the given (selected) row is visible.
        private void ScrollIntoLastElement(DoorFramePickerRow SelectedItem)
        {
            try
            {
                // The current position is moved before scrolling. Scrolling happens only when the
                // move reports success and a current item exists, so a row that is not among the
                // grid's items is not scrolled to.
                var index = SystemsGrid.Items.IndexOf(SelectedItem);
                var moved = SystemsGrid.Items.MoveCurrentToPosition(index);

                var item = SystemsGrid.Items.CurrentItem;
                if (moved == true && item != null)
                {
                    SystemsGrid.ScrollIntoView(item);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed scroll never breaks selection.
                _errorLogger.Log(ex, null);
            }
        }

        // Restores the grid layout and configures the Handing filter once the view is loaded.
        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to ContextIdle so it runs after the pending loaded, render and input work
            // on the dispatcher, when the columns exist and can take a saved layout.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);

                try
                {
                    layoutService.LoadLayoutFor(SystemsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch(ex, false);
                }

                // Runs even when the layout load failed, so the Handing buttons always get built
                // once the grid has loaded.
                ConfigureHandingFilter();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        // Persists the grid layout when the view is unloaded.
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new GridLayoutService is made per call; it holds no state between loading and
            // saving here.
            var layoutService = new GridLayoutService(_fileService, _errorLogger);

            try
            {
                layoutService.SaveLayoutFor(SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, false);
            }
        }

        // Applies the initial quick filters (height/width/profile/door frame type) once the grid has loaded.
        private void SystemsGrid_DataLoaded(object sender, EventArgs e)
        {
            if (DataContext == null)
                return;

            // Detaches itself before any early return, so the initial filter is tried at most once
            // per subscription made in ItemsCollectionChanged.
            SystemsGrid.DataLoaded -= SystemsGrid_DataLoaded;

            if (_skipOpeningFilters)
                return;

            var viewModel = (DoorFramesPickerViewModel)DataContext;
            // The initial filter is applied only when there is an active elevation with a framing
            // system.
            if (viewModel.InitialFilter == null ||
                _appService.ActiveElevation == null ||
                _appService.ActiveElevation.FramingSystem == null)
                return;

            var initialFilter = viewModel.InitialFilter;
            
            // Guards SetFilter and SetFilterString while buttons are checked in code; the finally
            // block clears the flag even if a match throws.
            isFilterInitializing = true;
            try
            {
                if (initialFilter.Height.HasValue)
                    SelectButtonInQuickFilter(HeightGroupPanel, (float)initialFilter.Height.Value, "Height");
                if (initialFilter.Width.HasValue)
                    SelectButtonInQuickFilter(WidthGroupPanel, (float)initialFilter.Width.Value, "Width");
                if (initialFilter.Profile.HasValue)
                    SelectButtonInQuickFilter(ProfileGroupPanel, (float)initialFilter.Profile.Value, "Default Profile");
                if (initialFilter.DoorFrameType.HasValue)
                    SelectButtonInQuickFilter(FrameStyleGroupPanel, initialFilter.DoorFrameType.Value, "FrameType");
            }
            finally
            {
                isFilterInitializing = false;
            }
        }

        // Recursively finds the quick-filter toggle button matching the given value and checks it.
        private void SelectButtonInQuickFilter<T>(Panel panel, T contentToMatch, string filterName)
        {
            if (panel.Children != null && contentToMatch != null)
            {
                // Walks nested panels depth-first, so buttons inside sub-panels of the group are
                // found too.
                foreach (var param_collection in panel.Children)
                {
                    if (param_collection is RadToggleButton btn && btn.Content != null)
                    {
                        var value = btn.Content.ToString();
                        // A null string here ends the whole search, not just this button.
                        if (value == null)
                            return;

                        var val = value;
                        // For frame types, the button text is mapped to its enum name (for example
                        // "Subframe" gives "Subframe") before comparing. Text missing from
                        // FrameStyleMapping throws KeyNotFoundException.
                        if (contentToMatch is DoorFrameType)
                            val = FrameStyleMapping[value].ToString();
                        if (val == contentToMatch.ToString())
                        {
                            btn.IsChecked = true;
                            // The matched value itself (float or DoorFrameType) is added to the
                            // column's distinct filter. Setting IsChecked does not raise Click, so
                            // the click handlers are not involved.
                            SystemsGrid.Columns[filterName].ColumnFilterDescriptor.DistinctFilter.AddDistinctValue(contentToMatch);
                        }
                    }
                    else if (param_collection is Panel p)
                    {
                        SelectButtonInQuickFilter<T>(p, contentToMatch, filterName);
                    }
                }
            }
        }

        // When the initial filter is set, adds a grid filter for its height.
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            if (e.PropertyName == null)
                return;

            if (e.PropertyName.Equals("InitialFilter"))
            {
                // A collapsed quick-filter host means no initial filtering at all.
                if (_skipOpeningFilters)
                    return;

                var viewModel = (DoorFramesPickerViewModel)DataContext;
                if (viewModel.InitialFilter == null)
                    return;

                if (viewModel.InitialFilter.Height != null)
                {
                    // This is a grid-level descriptor, separate from the Height column's distinct
                    // filter. Only OnClearFilters, through FilterDescriptors.Clear, removes it.
                    SystemsGrid.FilterDescriptors.Add(new FilterDescriptor("Height", FilterOperator.IsEqualTo, viewModel.InitialFilter.Height));
                }
            }

        }

        // Saves the edited row when a cell edit is committed with a changed value.
        private void OnCellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs args)
        {
            if (DataContext == null)
                return;

            // Cancelled edits are not saved.
            if (args.EditAction != GridViewEditAction.Commit)
                return;

            // The == compares the two object references, so only commits whose old and new data
            // are the same object are skipped. Otherwise the edited row, the cell's DataContext,
            // goes to SaveCommand.
            if (args.OldData == args.NewData)
                return;

            var viewModel = (DoorFramesPickerViewModel)DataContext;
            viewModel.SaveCommand.Execute(args.Cell.DataContext);
        }

        // Finalizes grid setup once loaded: creates the search filter and registers the header context menu.
        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            if (DataContext == null)
                return;

            var viewModel = (DoorFramesPickerViewModel)DataContext;

            try
            {
                // The search descriptor is created before the part-number descriptor is added.
                // OnClearFilters repeats the same two steps after clearing the grid's descriptors.
                SearchControl.CreateFilterDescriptor(SystemsGrid);
                SystemsGrid.FilterDescriptors.Add(_partNumberFilterDescriptor);
                HeaderContextMenuInitializer.Initialize(SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                // Failures here are passed to Catch2 with true, unlike the layout failures, which
                // go to Catch with false.
                _errorLogger.Catch2(ex, true, null);
            }
        }

        // Shows the "Part Nos" search input.
        private void OpenPartSearch_Click(object sender, RoutedEventArgs e)
        {
            PartSearchToggleButton.Visibility = Visibility.Collapsed;
            PartSearchPanel.Visibility = Visibility.Visible;
            PartNumberSearchBox.Focus();
        }

        // Hides the "Part Nos" search input and clears the filter.
        private void ClosePartSearch_Click(object sender, RoutedEventArgs e)
        {
            // Emptying the text already raises TextChanged, which unsets the descriptor. The
            // explicit reset keeps the filter cleared whether or not that event fires first.
            PartNumberSearchBox.Text = string.Empty;
            _partNumberFilterDescriptor.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            PartSearchPanel.Visibility = Visibility.Collapsed;
            PartSearchToggleButton.Visibility = Visibility.Visible;
        }

        private void PartNumberSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text sets the descriptor to its inactive UnsetValue. Any other text
            // is used exactly as typed, including leading and trailing spaces.
            _partNumberFilterDescriptor.Value = string.IsNullOrWhiteSpace(PartNumberSearchBox.Text)
                ? OperatorValueFilterDescriptorBase.UnsetValue
                : PartNumberSearchBox.Text;
        }

        /// <summary>
        /// Defaults the filter operator to "contains" when available (otherwise "equals") so a partial
        /// value is enough to filter.
        /// </summary>
        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
        {
            // Contains is preferred over IsEqualTo. When neither is offered, the grid's own
            // default operator is kept.
            if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.Contains))
                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.Contains;
            else if (args.AvailableOperators.Contains(Telerik.Windows.Data.FilterOperator.IsEqualTo))
                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.IsEqualTo;
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            OnClearFilters();
        }

        /// <summary>
        /// Resets all grid and column filters, the searches and the quick filters.
        /// </summary>
        public void OnClearFilters()
        {
            // Clearing FilterDescriptors also drops the search, part-number and initial Height
            // descriptors, so the search and part-number ones are re-created below. Column
            // distinct filters live on each column and need their own Clear.
            SystemsGrid.FilterDescriptors.Clear();
            foreach (var column in SystemsGrid.Columns)
            {
                column.ColumnFilterDescriptor.Clear();
            }

            // Reset the text-based search filter descriptors.
            SearchControl.CreateFilterDescriptor(SystemsGrid);
            PartNumberSearchBox.Text = string.Empty;
            _partNumberFilterDescriptor.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            SystemsGrid.FilterDescriptors.Add(_partNumberFilterDescriptor);

            // Hide the part-number search input and show its toggle button.
            PartSearchPanel.Visibility = Visibility.Collapsed;
            PartSearchToggleButton.Visibility = Visibility.Visible;

            // Unchecking sets IsChecked only and raises no Click, so the already-cleared column
            // filters are not toggled again.
            UncheckAllButtonsInPanel(QuickFilterPanel);

            SearchControl.SearchText = String.Empty;
        }

        // Scrolls the grid to keep the selected row in view.
        private void SystemsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (SystemsGrid.SelectedItem != null)
            {
                // The scroll is queued on the dispatcher and reads SelectedItem again when it
                // runs, so it targets whatever is selected by then.
                SystemsGrid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SystemsGrid.ScrollIntoViewAsync(SystemsGrid.SelectedItem, null);
                }));
            }
        }

        // Populates the Width/Height/Profile quick-filter button panels from the loaded items. Handler for the
        // items collection's CollectionChanged event.
        private void ItemsCollectionChanged(object sender, EventArgs e)
        {
            // Detaches from the grid's ItemsSource collection. When that is the same collection as
            // the view model's Items, the buttons are built only on the first change.
            ObservableCollection<DoorFramePickerRow> collection = (ObservableCollection<DoorFramePickerRow>)SystemsGrid.ItemsSource;
            collection.CollectionChanged -= ItemsCollectionChanged;
            if (collection != null)
            {
                // Values are sorted, de-duplicated and non-positive ones skipped. For example,
                // widths 900, 0, 800, 900 give two buttons: 800 and 900.
                foreach (double widthValue in collection.Select(d => d.Width).OrderBy(w => w).Distinct())
                {
                    if (widthValue <= 0)
                        continue;

                    // Content is stored as float, which SetFilterFloat reads back with as float?
                    // and SelectButtonInQuickFilter compares via ToString.
                    RadToggleButton checkBox = CreateRadioButton((float)widthValue, "WidthGroup", WidthRadioButtonChecked);
                    WidthGroupPanel.Children.Add(checkBox);
                }

                foreach (double heightValue in collection.Select(d => d.Height).OrderBy(h => h).Distinct())
                {
                    if (heightValue <= 0)
                        continue;

                    RadToggleButton checkBox = CreateRadioButton((float)heightValue, "HeightGroup", HeightRadioButtonChecked);
                    HeightGroupPanel.Children.Add(checkBox);
                }

                foreach (double defaultProfile in collection.Select(d => d.DefaultProfile).OrderBy(h => h).Distinct())
                {
                    if (defaultProfile <= 0)
                        continue;

                    RadToggleButton checkBox = CreateRadioButton((float)defaultProfile, "ProfileGroup", ProfileRadioButtonChecked);
                    ProfileGroupPanel.Children.Add(checkBox);
                }


                // DataLoaded is hooked only after the buttons exist, so the initial filter can
                // find and check them.
                SystemsGrid.DataLoaded += SystemsGrid_DataLoaded;
            }
        }

        private static RadToggleButton CreateRadioButton(float distinctValue, string group, RoutedEventHandler checkedHandler)
        {
            var checkBox = new RadToggleButton()
            {
                Padding = new Thickness(15, 3, 15, 3),
                Margin = new Thickness(10, 3, 0, 0),
                Content = distinctValue
            };
            // The Windows8 theme is set on each button made in code.
            checkBox.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            checkBox.Click += checkedHandler;
            return checkBox;
        }

        private void HingeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                // Hinge buttons filter the DoorHand column through HingeStyleMapping.
                SetFilter<Hand>("DoorHand", checkedRadioButton, HingeStyleMapping);
            }
        }

        private void ClosureRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter<ClosureType>("ClosureType", checkedRadioButton, ClosureStyleMapping);
            }
        }

        private void FrameStyleRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter<DoorFrameType>("FrameType", checkedRadioButton, FrameStyleMapping);
            }
        }

        private void WidthRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                // Width, height and profile buttons filter their numeric columns by the button's
                // float content.
                SetFilterFloat("Width", checkedRadioButton);
            }
        }

        private void HeightRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilterFloat("Height", checkedRadioButton);
            }
        }

        private void ProfileRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilterFloat("Default Profile", checkedRadioButton);
            }
        }

        // Toggles a distinct-value filter on the given grid column.
        private void SetFilterFloat(string columnName, ToggleButton checkedRadioButton)
        {
            // Unlike SetFilter and SetFilterString, this does not check isFilterInitializing.
            Telerik.Windows.Controls.GridViewColumn column = SystemsGrid.Columns[columnName];
            IColumnFilterDescriptor descriptor = column.ColumnFilterDescriptor;
            descriptor.SuspendNotifications();
            try
            {

                var content = checkedRadioButton.Content as float?;
                // A button whose content is not a float is ignored.
                if (!content.HasValue)
                    return;

                // Check if the value is already in the distinct values list
                if (descriptor.DistinctFilter.DistinctValues.Contains(content))
                {
                    // Toggling works like SetFilterString, but with the boxed float as the
                    // distinct value.
                    descriptor.DistinctFilter.RemoveDistinctValue(content);
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    descriptor.DistinctFilter.AddDistinctValue(content);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                descriptor.ResumeNotifications();
            }

        }

        private void PivotRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter<Pivot>("PivotType", checkedRadioButton, PivotStyleMapping);
            }
        }

        // Toggles a distinct-value filter on the given grid column, mapping the button's text through
        // the supplied dictionary first when present.
        private void SetFilter<T>(string columnName, RadToggleButton checkedRadioButton, Dictionary<string, T> contentToFilterMapping = null)
        {
            if (isFilterInitializing)
                return;

            Telerik.Windows.Controls.GridViewColumn column = SystemsGrid.Columns[columnName];
            IColumnFilterDescriptor descriptor = column.ColumnFilterDescriptor;
            descriptor.SuspendNotifications();
            try
            {

                var content = checkedRadioButton.Content as string;
                // Without a mapping or string content, nothing changes; the finally block still
                // resumes notifications.
                if (contentToFilterMapping == null || content == null)
                    return;

                // Check if the value is already in the distinct values list
                if (column is GridViewComboBoxColumn && ((GridViewBoundColumnBase)column).DataType == typeof(string))
                {
                    var contentVal = contentToFilterMapping[content]?.ToString();
                    if (descriptor.DistinctFilter.DistinctValues.Contains(contentVal))
                    {
                        descriptor.DistinctFilter.RemoveDistinctValue(contentVal);
                        checkedRadioButton.IsChecked = false;
                    }
                    else
                    {
                        descriptor.DistinctFilter.AddDistinctValue(contentVal);
                        checkedRadioButton.IsChecked = true;
                    }
                    // Returns here so the enum-valued branch below does not also toggle.
                    return;
                }

                // Other columns filter on the enum value itself. Text that is not a key throws and
                // ends in the catch, leaving the filter unchanged.
                var contentToFilter = contentToFilterMapping[content];
                if (descriptor.DistinctFilter.DistinctValues.Contains(contentToFilter))
                {
                    descriptor.DistinctFilter.RemoveDistinctValue(contentToFilter);
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    descriptor.DistinctFilter.AddDistinctValue(contentToFilter);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                descriptor.ResumeNotifications();
            }

        }

        private void ClearQuickFilter()
        {
            // Only unchecks the buttons; the column filters are left as they are.
            UncheckAllButtonsInPanel(this.QuickFilterPanel);
        }

        // Recursively unchecks every toggle button in the given panel.
        private static void UncheckAllButtonsInPanel(Panel panel)
        {
            foreach (var param_collection in panel.Children)
            {
                if (param_collection is RadToggleButton btn)
                {
                    // Setting IsChecked raises no Click, so no filter changes here.
                    btn.IsChecked = false;
                }
                else if (param_collection is Panel p)
                {
                    UncheckAllButtonsInPanel(p);
                }
            }
        }

        // Saves the grid's column visibilities and order when the view unloads.
        private void PickerView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Visibilities and order are saved in separate try blocks, so a failure in one
                // does not stop the other.
                HeaderContextMenuInitializer.SaveGridColumnsVisibilities(SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }

            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsOrder(SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }
    }
}
