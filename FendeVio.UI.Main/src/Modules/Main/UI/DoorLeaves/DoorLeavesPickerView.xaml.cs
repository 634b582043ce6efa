/*
 * Code-behind for a door-leaf picker built on a Telerik RadGridView: it wires the grid to
 * DoorLeavesPickerViewModel and turns clicks on quick-filter toggle buttons into distinct-value
 * column filters. The constructor subscribes to view-model and grid events. When the view model's
 * items change, width and height buttons are built from the rows. After the grid's next
 * DataLoaded, the view model's InitialDoorFilter is applied by checking matching buttons, with
 * isFilterInitializing raised so the toggle helpers stand still. The grid layout is restored at
 * ContextIdle after load and saved on unload, and OnClearFilters resets every filter and reloads
 * the unfiltered list.
 */
using CalvaVex.MVVM.IO;
using System;
using Telerik.Windows.Controls;
using FendeVio.UI.Common.UI;
using FendeVio.Core.Processing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using System.Windows.Threading;
using Telerik.Windows.Controls.Input;
using FendeVio.Modules.Main.UI.DoorFrames;
using System.Windows.Controls.Primitives;
using FendeVio.UI.Common.Behaviors;
using Prism.Events;
using FendeVio.Modules.Main.Controls;


namespace FendeVio.Modules.Main.UI.DoorLeaves
{
    /// <summary>
    /// Interaction logic for DoorLeavesPickerView.xaml
    /// </summary>
    public partial class DoorLeavesPickerView : UserControl, IClearFiltersHandler
    {
        /// <summary>
        /// Base name shared by GridLayoutService and HeaderContextMenuInitializer when they load or
        /// save this grid's layout, column visibility and column order.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "DoorLeavesPickerView";
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Read once from QuickFilterHost.IsCollapsed in the constructor. When true, FilterItems
        /// does nothing and ItemsCollectionChanged adds no extra button for a selected width or
        /// height missing from the rows.
        /// </summary>
        private bool _skipOpeningFilters;
        /// <summary>
        /// Set only inside FilterItems; while true, SetFilter and SetFilterString return before
        /// touching any filter.
        /// </summary>
        private bool isFilterInitializing = false;
        /// <summary>
        /// One instance lives as long as the view. OnGridViewLoaded adds it to the grid, and
        /// OnClearFilters adds it back after clearing the collection. Its Value alternates between
        /// the search text and UnsetValue.
        /// </summary>
        private readonly PartNumbersSearchFilterDescriptor _partNumberFilterDescriptor
            = new PartNumbersSearchFilterDescriptor("PartNumbersSearchText");

        /// <summary>
        /// Maps button text to enum values. SetFilter looks up a clicked button's string content
        /// here. A button whose text is not a key throws KeyNotFoundException, which SetFilter
        /// catches.
        /// </summary>
        private Dictionary<string, DoorLeafType> LeafTypeMapping = new Dictionary<string, DoorLeafType>()
        {
            {"Standard", DoorLeafType.Standard},
            {"Frameless", DoorLeafType.Frameless},
            {"Flush", DoorLeafType.Flush}
        };
        private Dictionary<string, DoorStile> DoorStileMapping = new Dictionary<string, DoorStile>()
        {
            { "Narrow", DoorStile.Narrow },
            { "Medium", DoorStile.Medium },
            { "Wide", DoorStile.Wide }
        };

        private Dictionary<string, DoorFrameType> FrameStyleMapping = new Dictionary<string, DoorFrameType>()
        {
            {"Up & Over (No Transom)", DoorFrameType.FrameWithoutTransom},
            {"H Frame (w/o Transom Header)", DoorFrameType.FrameWithoutTransomHeader},
            {"Transom (w/ Transom Header)", DoorFrameType.FrameWithTransomHeader},
            {"Subframe", DoorFrameType.Subframe}
        };

        private Dictionary<string, ClosureType> ClosureStyleMapping = new Dictionary<string, ClosureType>()
        {
            {"Surface Mount", ClosureType.OverheadSurfaceMount},
            {"Overhead Concealed", ClosureType.OverheadConcealed},
            {"Bottom Concealed", ClosureType.BottomConcealed},
            {"Other", ClosureType.Other }
        };

        /// <summary>
        /// Used for the column named nameof(DoorLeaf.Hinge), which FilterItems also addresses by
        /// the literal "Hinge".
        /// </summary>
        private Dictionary<string, Pivot> PivotStyleMapping = new Dictionary<string, Pivot>()
        {
            {"Offset", Pivot.Offset},
            {"Center", Pivot.Center},
            {"Butt Hung", Pivot.ButtHung},
            {"Continuous Gear", Pivot.ContinuousGear},
            {"Other", Pivot.Other}
        };

        /// <summary>
        /// Feeds the "Hand" column. SelectButtonInQuickFilter uses it to turn button text into a
        /// Hand name before comparing.
        /// </summary>
        private Dictionary<string, Hand> HingeStyleMapping = new Dictionary<string, Hand>()
        {
            { "Left", Hand.Left },
            { "Right", Hand.Right },
            { "Pair", Hand.Pair },
            { "Other", Hand.Other }
        };

        public DoorLeavesPickerView(IFileService fileService, IErrorLogger errorLogger, IEventAggregator eventAggregator)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            InitializeComponent();

            // Read after InitializeComponent, since the XAML element exists only from then on.
            _skipOpeningFilters = QuickFilterHost.IsCollapsed;


            // DataContext must already hold a DoorLeavesPickerViewModel once InitializeComponent
            // returns. A null here makes the next line throw.
            var viewModel = (DoorLeavesPickerViewModel)DataContext;
            viewModel.Items.CollectionChanged += ItemsCollectionChanged;
            Unloaded += Control_Unloaded;
            PickerViewGridView.Loaded += GridView_Loaded;
            // Two handlers hang on the grid's items view: this one publishes whether the view is
            // empty, and the one below pushes counts to the view model.
            PickerViewGridView.Items.CollectionChanged += ViewableGridCollectionChanged;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Runs on each change to the grid's items view. It copies the visible count and
        /// Items.TotalItemCount into the view model for display, and does nothing while DataContext
        /// is null.
        /// </summary>
        private void OnCollectionChanged(object? sender, EventArgs e)
        {
            if (DataContext != null)
            {
                var datacontext = (DoorLeavesPickerViewModel)DataContext;
                datacontext.DisplayedResults = PickerViewGridView.Items.Count;
                datacontext.TotalResults = PickerViewGridView.Items.TotalItemCount;
            }
        }

        /// <summary>
        /// Only two properties matter. A non-null SelectedItem scrolls the grid to that row, and a
        /// new HandingConvention rebuilds the handing buttons.
        /// </summary>
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (DataContext is not DoorLeavesPickerViewModel viewModel)
                return;

            if (e.PropertyName == nameof(DoorLeavesPickerViewModel.SelectedItem))
            {
                if (viewModel.SelectedItem != null)
                {
                    this.ScrollIntoLastElement(viewModel.SelectedItem);
                }
            }
            else if (e.PropertyName == nameof(DoorLeavesPickerViewModel.HandingConvention))
            {
                ConfigureHandingFilter();
            }
        }

        /// <summary>
        /// Swaps the Hand filter UI for the Handing panel and rebuilds its toggle buttons. It runs
        /// from GridView_Loaded and on each HandingConvention change, and clearing the panel first
        /// keeps repeated calls from stacking buttons.
        /// </summary>
        private void ConfigureHandingFilter()
        {
            if (DataContext is not DoorLeavesPickerViewModel viewModel)
                return;

            var convention = viewModel.HandingConvention;

            // Swap label visibility: show "Handing" label, hide the Hand label
            HandFilterLabel.Visibility = Visibility.Collapsed;
            HingeRadioButtonContainer.Visibility = Visibility.Collapsed;
            HandingFilterLabel.Visibility = Visibility.Visible;
            HandingGroupPanel.Visibility = Visibility.Visible;

            // Clear previous buttons
            HandingGroupPanel.Children.Clear();

            // Use the acronyms from DoorHanding.GetOptions — deduplicated
            var optionsFromInterior = DoorHanding.GetOptions(convention, true);
            // Exterior options come first in the concatenation, so GroupBy(...).First() keeps the
            // exterior option when both sides share an acronym. For example, exterior {A, B} and
            // interior {B, C} give buttons A, B (exterior) and C.
            var optionsFromExterior = DoorHanding.GetOptions(convention, false);
            var allUniqueOptions = optionsFromExterior
                .Concat(optionsFromInterior)
                .GroupBy(o => o.Acronym)
                .Select(g => g.First());

            // TryFindResource returns null when the style is missing, and the buttons then keep
            // their default style.
            var buttonStyle = HandingGroupPanel.TryFindResource("HandingFilterTileStyle") as Style;

            foreach (var option in allUniqueOptions)
            {
                // Content holds the acronym string that SetFilterString matches against the
                // "Handing" column's distinct values. Tag keeps the full option object.
                var button = new RadToggleButton
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Content = option.Acronym,
                    Tag = option,
                    Style = buttonStyle
                };
                button.Click += HandingRadioButtonChecked;
                HandingGroupPanel.Children.Add(button);
            }
        }

        private void HandingRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilterString("Handing", checkedRadioButton);
            }
        }

        /// <summary>
        /// Toggles one acronym in the column's DistinctFilter: present means removed and unchecked,
        /// absent means added and checked. IsChecked is set from the filter state, not left to the
        /// click. Notifications are suspended so the change applies as one filter update, and the
        /// finally block resumes them even on the early return for non-string content.
        /// </summary>
        private void SetFilterString(string columnName, RadToggleButton checkedRadioButton)
        {
            if (isFilterInitializing) return;

            var filterDescriptor = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;
            filterDescriptor.SuspendNotifications();
            try
            {
                if (checkedRadioButton.Content is not string value)
                    return;

                if (filterDescriptor.DistinctFilter.DistinctValues.Contains(value))
                {
                    filterDescriptor.DistinctFilter.RemoveDistinctValue(value);
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    filterDescriptor.DistinctFilter.AddDistinctValue(value);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                filterDescriptor.ResumeNotifications();
            }
        }

        /// <summary>
        /// Finds the row's position in the grid's filtered and sorted items view and makes it
        /// current. It scrolls only when the move succeeded, so a row absent from the view (IndexOf
        /// gives -1) is not scrolled to. Any exception is logged.
        /// </summary>
        private void ScrollIntoLastElement(DoorLeafPickerRow SelectedItem)
        {
            try
            {
                int position = PickerViewGridView.Items.IndexOf(SelectedItem);
                var flag = PickerViewGridView.Items.MoveCurrentToPosition(position);
                var currentItem = PickerViewGridView.Items.CurrentItem;

                if (flag && currentItem != null)
                {
                    PickerViewGridView.ScrollIntoView(currentItem);
                }
            }
            catch (Exception exception)
            {
                _errorLogger.Log(exception);
            }
        }

        /// <summary>
        /// Content is the boxed float itself rather than text, so SetFilterFloat can read it back
        /// with "as float?". The group argument is not used. Click triggers the handler.
        /// </summary>
        private static RadToggleButton CreateRadioButton(float distinctValue, string group, RoutedEventHandler checkedHandler)
        {
            var button = new RadToggleButton
            {
                Padding = new Thickness(15, 3, 15, 3),
                Margin = new Thickness(10, 3, 0, 0),
                Content = distinctValue,
            };
            button.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            button.Click += checkedHandler;
            return button;
        }

        /// <summary>
        /// Same layout as CreateRadioButton, but the content is a string and the handler is
        /// attached to Checked instead of Click.
        /// </summary>
        private static RadToggleButton CreateStringRadioButton(string distinctValue, string group, RoutedEventHandler checkedHandler)
        {
            var button = new RadToggleButton
            {
                Padding = new Thickness(15, 3, 15, 3),
                Margin = new Thickness(10, 3, 0, 0),
                Content = distinctValue,
            };
            button.SetValue(StyleManager.ThemeProperty, new Windows8Theme());
            button.Checked += checkedHandler;
            return button;
        }

        /// <summary>
        /// Quick-filter handlers like this one and the ones below differ only in the column name
        /// and the mapping they pass to SetFilter or SetFilterFloat.
        /// </summary>
        private void HingeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter<Hand>("Hand", checkedRadioButton, this.HingeStyleMapping);
            }    
        }

        private void ClosureRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter<ClosureType>("Closure Type", checkedRadioButton, this.ClosureStyleMapping);
            }
        }

        /// <summary>
        /// Layout restore is queued at ContextIdle so it runs after the grid has finished loading.
        /// A failed restore is logged, and the handing buttons are still built afterwards.
        /// </summary>
        private void GridView_Loaded(object? sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var layoutService = new GridLayoutService(_fileService, _errorLogger);

                try
                {
                    layoutService.LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
                }
                catch (Exception exception)
                {
                    _errorLogger.Catch(exception);
                }

                ConfigureHandingFilter();

            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Saves the grid layout under the same base name that GridView_Loaded restores. Failures
        /// are logged, not thrown.
        /// </summary>
        private void Control_Unloaded(object? sender, RoutedEventArgs e)
        {
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                layoutService.SaveLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exception)
            {
                _errorLogger.Catch(exception);
            }
        }

        /// <summary>
        /// Ignores cancelled edits and commits where OldData and NewData are the same object.
        /// Otherwise it saves the row bound to the edited cell through SaveCommand.
        /// </summary>
        private void OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs args)
        {
            if (DataContext == null)
            {
                return;
            }

            if (args.EditAction != GridViewEditAction.Commit || args.OldData == args.NewData)
            {
                return;
            }
            ((DoorLeavesPickerViewModel)DataContext!).SaveCommand.Execute((DoorLeafPickerRow)args.Cell.DataContext);
        }

        /// <summary>
        /// Adds the search control's descriptor and the part-number descriptor to the grid, then
        /// sets up the header context menu. The two descriptors must be re-added whenever
        /// FilterDescriptors is cleared, as OnClearFilters does.
        /// </summary>
        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            try
            {
                SearchControl.CreateFilterDescriptor(PickerViewGridView);
                PickerViewGridView.FilterDescriptors.Add(_partNumberFilterDescriptor);

                HeaderContextMenuInitializer.Initialize(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }
        }

        
            private void OpenPartSearch_Click(object sender, RoutedEventArgs e)
        {
            PartSearchToggleButton.Visibility = Visibility.Collapsed;
            PartSearchPanel.Visibility = Visibility.Visible;
            PartNumberSearchBox.Focus();
        }

        /// <summary>
        /// Emptying the text and resetting Value to UnsetValue leaves the part-number descriptor in
        /// the same state as a blank search box.
        /// </summary>
        private void ClosePartSearch_Click(object sender, RoutedEventArgs e)
        {
            PartNumberSearchBox.Text = string.Empty;
            _partNumberFilterDescriptor.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            PartSearchPanel.Visibility = Visibility.Collapsed;
            PartSearchToggleButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Blank or whitespace-only text maps to UnsetValue; anything else is passed untrimmed, so
        /// " 12" keeps its leading space.
        /// </summary>
        private void PartNumberSearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _partNumberFilterDescriptor.Value = string.IsNullOrWhiteSpace(PartNumberSearchBox.Text)
                ? OperatorValueFilterDescriptorBase.UnsetValue
                : PartNumberSearchBox.Text;
        }

        /// <summary>
        /// Sets the first default operator in a column's filter menu: Contains when offered,
        /// otherwise IsEqualTo, otherwise whatever default the grid picks.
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

        /// <summary>
        /// Each save sits in its own try block, so a failure saving visibilities does not skip
        /// saving column order.
        /// </summary>
        private void DoorLeavesPickerView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsVisibilities(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }

            try
            {
                HeaderContextMenuInitializer.SaveGridColumnsOrder(PickerViewGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }
        }

        private void ClearFilterButton_Click(object? sender, RoutedEventArgs e)
        {
            OnClearFilters();
        }

        /// <summary>
        /// FilterDescriptors.Clear also removes the search and part-number descriptors, which is
        /// why both are created or added again right after. The steps then clear each column's
        /// distinct filter, uncheck the quick-filter buttons, publish FilterChanged(false) and ask
        /// the view model to load the unfiltered list.
        /// </summary>
        public void OnClearFilters()
        {
            PickerViewGridView.FilterDescriptors.Clear();
            SearchControl.CreateFilterDescriptor(PickerViewGridView);
            PartNumberSearchBox.Text = string.Empty;
            _partNumberFilterDescriptor.Value = OperatorValueFilterDescriptorBase.UnsetValue;
            PickerViewGridView.FilterDescriptors.Add(_partNumberFilterDescriptor);
            PartSearchPanel.Visibility = Visibility.Collapsed;
            PartSearchToggleButton.Visibility = Visibility.Visible;
            foreach (var column in PickerViewGridView.Columns)
            {
                column.ColumnFilterDescriptor.Clear();
            }
            UncheckAllButtonsInPanel(QuickFilterPanel);
            _eventAggregator.GetEvent<FilterChanged>().Publish(false);
            if (DataContext is DoorLeavesPickerViewModel vm)
            {
                vm.LoadUnfilteredListCommand.Execute();
            }
        }

        private void ClearQuickFilter()
        {
            UncheckAllButtonsInPanel(QuickFilterPanel);
        }

        /// <summary>
        /// Depth-first walk that unchecks every RadToggleButton. It descends only into children
        /// that are Panels, so buttons wrapped in other element types are not reached. Unchecking
        /// here does not touch any filter.
        /// </summary>
        private static void UncheckAllButtonsInPanel(Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is RadToggleButton button)
                {
                    button.IsChecked = false;
                }
                else if (child is Panel innerPanel)
                {
                    UncheckAllButtonsInPanel(innerPanel);
                }
            }
        }

        private void LeafTypeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter("Leaf Type", checkedRadioButton, LeafTypeMapping);
            }
        }

        private void DoorStileRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter("Door Stile", checkedRadioButton, DoorStileMapping);
            }
        }

        private void WidthRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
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

        /// <summary>
        /// After any change to the grid's items view, publishes true when no rows are visible and
        /// false otherwise.
        /// </summary>
        private void ViewableGridCollectionChanged(object? sender, EventArgs e)
        {
            var collectionEmpty = false;
            if (PickerViewGridView.Items.Count == 0)
            {
                collectionEmpty = true;
            }

            _eventAggregator.GetEvent<FilterChanged>().Publish(collectionEmpty);
        }


        /// <summary>
        /// Float counterpart of SetFilterString for the Width, Height and Default Profile columns.
        /// Content that is not a boxed float yields null and changes nothing. After the toggle it
        /// publishes FilterChanged with whether the grid shows zero rows.
        /// </summary>
        private void SetFilterFloat(string columnName, RadToggleButton checkedRadioButton)
        {
            var filterDescriptor = PickerViewGridView.Columns[columnName].ColumnFilterDescriptor;
            filterDescriptor.SuspendNotifications();
            try
            {
                float? selectedValue = checkedRadioButton.Content as float?;
                if (selectedValue == null)
                    return;

                bool hasNoResults = false;
                if (filterDescriptor.DistinctFilter.DistinctValues.Contains(selectedValue))
                {
                    filterDescriptor.DistinctFilter.RemoveDistinctValue(selectedValue);
                    checkedRadioButton.IsChecked = false;

                }
                else
                {
                    filterDescriptor.DistinctFilter.AddDistinctValue(selectedValue);
                    checkedRadioButton.IsChecked = true;
                }

                if (PickerViewGridView.Items.Count == 0)
                {
                    hasNoResults = true;
                }
                _eventAggregator.GetEvent<FilterChanged>().Publish(hasNoResults);
            }
            catch (Exception)
            {
            }
            finally
            {
                filterDescriptor.ResumeNotifications();
            }
        }

        private void PivotRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton checkedRadioButton)
            {
                SetFilter<Pivot>(nameof(DoorLeaf.Hinge), checkedRadioButton, this.PivotStyleMapping);
            }
        }

        /// <summary>
        /// Toggles an enum value in a column's distinct filter by turning the button text into an
        /// enum value through the mapping. A null mapping or non-string content returns without
        /// change. An unmapped text throws inside the try, and the finally block still resumes
        /// notifications.
        /// </summary>
        private void SetFilter<T>(string columnName, RadToggleButton checkedRadioButton, Dictionary<string, T>? contentToFilterMapping = null)
        {
            if (isFilterInitializing) return;

            var column = PickerViewGridView.Columns[columnName];
            var FilterDescriptor = column.ColumnFilterDescriptor;

            FilterDescriptor.SuspendNotifications();
            try
            {
                var content = checkedRadioButton.Content as string;

                if (contentToFilterMapping == null || content == null)
                    return;

                // String-typed combo columns filter on the enum's name, not its value. For
                // example, "Butt Hung" maps to Pivot.ButtHung and is stored as "ButtHung".
                if (column is GridViewComboBoxColumn comboCol && comboCol.DataType == typeof(string))
                {
                    string? value = contentToFilterMapping[content]?.ToString();
                    if (FilterDescriptor.DistinctFilter.DistinctValues.Contains(value))
                    {
                        FilterDescriptor.DistinctFilter.RemoveDistinctValue(value);
                        checkedRadioButton.IsChecked = false;
                    }
                    else
                    {
                        FilterDescriptor.DistinctFilter.AddDistinctValue(value);
                        checkedRadioButton.IsChecked = true;
                    }
                    return;
                }

                var selectedValue = contentToFilterMapping[content];
                // Removal is also triggered when the raw button text is present, but only the
                // mapped enum value is removed.
                if (FilterDescriptor.DistinctFilter.DistinctValues.Contains(selectedValue) || FilterDescriptor.DistinctFilter.DistinctValues.Contains(content))
                {
                    FilterDescriptor.DistinctFilter.RemoveDistinctValue(selectedValue);
                    checkedRadioButton.IsChecked = false;
                }
                else
                {
                    FilterDescriptor.DistinctFilter.AddDistinctValue(selectedValue);
                    checkedRadioButton.IsChecked = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                FilterDescriptor.ResumeNotifications();
            }
        }

        /// <summary>
        /// Recursively finds the quick-filter button that matches contentToMatch, checks it and
        /// adds contentToMatch as-is to the named column's distinct filter. For Hand, Pivot and
        /// ClosureType, the button text is first mapped to its enum name. Floats compare by
        /// ToString, so a value of 36 matches a button whose content is 36. An unmapped button text
        /// throws out of this method.
        /// </summary>
        private void SelectButtonInQuickFilter<T>(Panel panel, T contentToMatch, string filterName)
        {
            if (contentToMatch == null)
                throw new NullReferenceException("contentToMatch cannot be null");

            if (panel.Children != null)
            {
                foreach (var child in panel.Children)
                {
                    if (child is RadToggleButton button)
                    {
                        var buttonContent = button.Content.ToString();

                        if (buttonContent == null)
                            throw new Exception("Button content in quick filter was unexpectedly null.");

                        string contentToCompare = buttonContent;

                        if (contentToMatch is Hand)
                            contentToCompare = this.HingeStyleMapping[buttonContent].ToString();
                        if (contentToMatch is Pivot)
                            contentToCompare = this.PivotStyleMapping[buttonContent].ToString();
                        if (contentToMatch is ClosureType)
                            contentToCompare = this.ClosureStyleMapping[buttonContent].ToString();

                        if (contentToCompare == contentToMatch.ToString())
                        {
                            button.IsChecked = true;
                            this.PickerViewGridView.Columns[filterName].ColumnFilterDescriptor.DistinctFilter.AddDistinctValue(contentToMatch);
                        }
                    }
                    else if (child is Panel innerPanel)
                    {
                        SelectButtonInQuickFilter(innerPanel, contentToMatch, filterName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Description text from the enum member's DescriptionAttribute, or an empty
        /// string when there is none. A value that names no declared member makes GetField return
        /// null, and the call then throws.
        /// </summary>
        public string GetEnumDescription(Enum enumVal)
        {
            var attributes = (DescriptionAttribute[])enumVal.GetType().GetField(enumVal.ToString())!.GetCustomAttributes(typeof(DescriptionAttribute), false);
            var description = "";

            for (var i = 0; i < attributes.Length; i++)
            {
                description = attributes[i].Description;
            }

            return description;
        }
        private void ItemsCollectionChanged(object? sender, EventArgs e)
        {
            // Works only when ItemsSource is an ObservableRangeCollection of rows; otherwise it
            // builds no buttons and keeps no subscription change.
            var items = PickerViewGridView.ItemsSource as CalvaVex.Mvvm.Collections.ObservableRangeCollection<DoorLeafPickerRow>;
            if (items == null) return;
            // Detaches from the ItemsSource collection before the buttons are added.
            items.CollectionChanged -= ItemsCollectionChanged;
            var widths = items
                 .Select(d => d.OpeningWidth)
                 .OrderBy(w => w)
                 .Distinct();

            // Zero means no width or height filter is set in the view model.
            float selectedWidthValue = 0;
            float selectedHeightValue = 0;
            bool widthIsInFilteredResults = false;
            var datacontext = (DoorLeavesPickerViewModel)DataContext!;
            if (DataContext != null)
            {
                var vm = (DoorLeavesPickerViewModel)DataContext;
                if (vm.WidthFilter.HasValue)
                {
                    selectedWidthValue = (float)vm.WidthFilter.Value;
                }
                if (vm.HeightFilter.HasValue)
                {
                    selectedHeightValue = (float)vm.HeightFilter.Value;
                }
            }

            // Adds one button per distinct positive width, in ascending order. While walking, it
            // notes whether the view model's selected width appears among the rows.
            foreach (var width in widths)
            {
                if ((float)width == selectedWidthValue)
                {
                    widthIsInFilteredResults = true;
                }
                if (width <= 0) continue;
                var radioBtn = CreateRadioButton((float)width, "WidthGroupPanel", this.WidthRadioButtonChecked);
                WidthGroupPanel.Children.Add(radioBtn);
            }

            // A selected width that no row has still gets its own button, and the list is flagged
            // empty. For example, widths {0, 36, 42, 36} with WidthFilter 48 give buttons 36, 42
            // and 48, and IsFilteredListEmpty becomes true.
            if (!_skipOpeningFilters && !widthIsInFilteredResults && selectedWidthValue != 0)
            {
                var radioBtn = CreateRadioButton(selectedWidthValue, "WidthGroupPanel", this.WidthRadioButtonChecked);
                WidthGroupPanel.Children.Add(radioBtn);
                datacontext!.IsFilteredListEmpty = true;
            }

            var heights = items
                .Select(d => d.OpeningHeight)
                .OrderBy(h => h)
                .Distinct();

            // The same flag is reused for heights and follows the same rules as for widths.
            widthIsInFilteredResults = false;
            foreach (var height in heights)
            {
                if ((float)height == selectedHeightValue)
                {
                    widthIsInFilteredResults = true;
                }
                if (height <= 0) continue;
                var radioBtn = CreateRadioButton((float)height, "HeightGroup", this.HeightRadioButtonChecked);
                HeightGroupPanel.Children.Add(radioBtn);
            }
            if (!_skipOpeningFilters && !widthIsInFilteredResults && selectedHeightValue != 0)
            {
                var radioBtn = CreateRadioButton((float)selectedHeightValue, "HeightGroupPanel", this.HeightRadioButtonChecked);
                HeightGroupPanel.Children.Add(radioBtn);
                datacontext!.IsFilteredListEmpty = true;
            }

            // The initial filter is applied only after the grid's next DataLoaded, when the new
            // buttons and rows are in place.
            PickerViewGridView.DataLoaded += PickerGrid_DataLoaded;
        }

        /// <summary>
        /// One-shot handler: it detaches before running, so later data loads do not reapply the
        /// initial filter.
        /// </summary>
        private void PickerGrid_DataLoaded(object? sender, EventArgs e)
        {
            PickerViewGridView.DataLoaded -= PickerGrid_DataLoaded;
            FilterItems();
        }


        /// <summary>
        /// Applies the view model's InitialDoorFilter by checking the matching button in each panel
        /// and adding the value to its column. It does nothing without a DataContext, when opening
        /// filters are skipped, or when there is no initial filter. Pin_Click also calls it after
        /// pinning a row.
        /// </summary>
        private void FilterItems()
        {
            if (DataContext == null)
                return;

            if (_skipOpeningFilters)
                return;

            var vm = (DoorLeavesPickerViewModel)DataContext;
            if (vm.InitialDoorFilter == null) return;

            var initialFilter = vm.InitialDoorFilter;

            isFilterInitializing = true;
            try
            {
                if (initialFilter.Closure.HasValue)
                    this.SelectButtonInQuickFilter(ClosureGroupPanel, initialFilter.Closure, "Closure Type");

                if (initialFilter.Pivot.HasValue)
                    this.SelectButtonInQuickFilter(PivotGroupPanel, initialFilter.Pivot, "Hinge");

                if (initialFilter.Hand.HasValue)
                    this.SelectButtonInQuickFilter(HingeRadioButtonContainer, initialFilter.Hand, "Hand");

                // Width and height are cast to float so they compare equal to the float content of
                // the buttons made by CreateRadioButton.
                if (initialFilter.Width.HasValue)
                    this.SelectButtonInQuickFilter(WidthGroupPanel, (float)initialFilter.Width.Value, "Width");

                if (initialFilter.Height.HasValue)
                    this.SelectButtonInQuickFilter(HeightGroupPanel, (float)initialFilter.Height.Value, "Height");
            }
            finally
            {
                // Always close the gate after all filters have been set
                isFilterInitializing = false;
            }
        }

        /// <summary>
        /// Detaches itself first so it runs once per subscription, then awaits the view model's
        /// LoadItems.
        /// </summary>
        private async void PickerGrid_LoadAllData(object? sender, EventArgs e)
        {
            PickerViewGridView.DataLoaded -= PickerGrid_LoadAllData;
            if (DataContext == null)
                return;

            await ((DoorLeavesPickerViewModel)DataContext).LoadItems();
        }

        /// <summary>
        /// The clicked button's DataContext is the row to pin. After PinCommand runs, the initial
        /// filter is applied again, and any exception, including one from FilterItems, is logged.
        /// </summary>
        private void Pin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext == null)
                    return;
                var vm = (DoorLeavesPickerViewModel)DataContext;
                if (sender is RadButton button)
                {
                    var currentDoor = (DoorLeafPickerRow)button.DataContext;
                    vm.PinCommand.Execute(currentDoor);
                }
                FilterItems();
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception, true);
            }
        }
    }
}
