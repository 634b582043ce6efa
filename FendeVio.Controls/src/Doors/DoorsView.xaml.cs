/*
 * A WPF user control that shows Door items in a Telerik grid and filters them with radio buttons.
 * On construction it restores the saved grid layout, and it saves the layout again when its
 * DataContext is cleared. On the first data load it builds one width radio and one height radio
 * for each distinct positive value in the data. Checking any radio replaces that column's filter
 * with a single equality test. If the view model carries a context Door, its values pre-check the
 * matching radios one property at a time, which filters the grid through the same Checked
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using FendeVio.Entities;
using FendeVio.Services;

namespace FendeVio.Controls.Doors
{
    /// <summary>
    /// Interaction logic for DoorsView.xaml
    /// </summary>
    public partial class DoorsView : UserControl
    {
        /// <summary>
        /// Used for both the load and the save, so both calls name the same stored layout.
        /// </summary>
        private const String LAYOUT_FILE_BASENAME = "Doors List";
        GridLayoutService gridLayoutService;

        /// <summary>
        /// Maps a radio's text to the value the PivotType column is compared against. A "Butt"
        /// radio filters for "Butt Hung", while other pivot radios filter on their own text.
        /// </summary>
        private Dictionary<string, string> PivotFilterMapping = new Dictionary<string, string>()
        {
           { "Butt", "Butt Hung" } // Must pass the pivotType instead of pivot group because we don't want all pivot types in the group...
        };
        public DoorsView()
        {
            InitializeComponent();
            this.DataContextChanged += DoorsView_DataContextChanged;

            // Layout
            gridLayoutService = new GridLayoutService(new FileService());
            // Any exception while loading is swallowed, so the grid keeps the columns it was built
            // with.
            try
            {
                gridLayoutService.LoadLayoutFor(SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
            }

            this.SystemsGrid.FilterOperatorsLoading += SystemsGrid_FilterOperatorsLoading;

            // The handler unsubscribes itself, so the width and height radios are built only once
            // per control instance.
            SystemsGrid.DataLoaded += SystemsGrid_DataLoaded;
        }

        /// <summary>
        /// Sets the operator that each column's filter popup starts with: Contains for Description
        /// and StartsWith for the five listed text columns. Every other column keeps the grid's
        /// default.
        /// </summary>
        private void SystemsGrid_FilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs e)
        {
            if (e.Column.UniqueName == "Description")
            {
                e.DefaultOperator1 = FilterOperator.Contains;
            }
            else if (e.Column.UniqueName == "Hinge" ||
                     e.Column.UniqueName == "PivotType" ||
                     e.Column.UniqueName == "ClosureType" ||
                     e.Column.UniqueName == "StileType" ||
                     e.Column.UniqueName == "Swing")
            {
                e.DefaultOperator1 = FilterOperator.StartsWith;
            }
        }

        // Save layout on context destroy
        private void DoorsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext is taken as the view being torn down, which is the only point
            // where the layout is written back. Save errors are swallowed like load errors.
            if (e.NewValue == null)
            {
                // Save layout
                gridLayoutService = new GridLayoutService(new FileService());
                try
                {
                    gridLayoutService.SaveLayoutFor(SystemsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Clearing the descriptors removes every column filter, including those set by radios.
        /// Unchecking the radios afterwards only resets their look, because unchecking does not
        /// raise Checked.
        /// </summary>
        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            SystemsGrid.FilterDescriptors.Clear();
            ClearQuickFilter();
        }

        private void SystemsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (SystemsGrid.SelectedItem != null)
            {
                this.SystemsGrid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Turns out if you don't do this then you won't get the item to scroll properly if it is already in view. It'll scroll off screen.
                    SystemsGrid.ScrollIntoViewAsync(SystemsGrid.SelectedItem, null);
                }));
            }
        }

        private void SystemsGrid_DataLoaded(object sender, EventArgs e)
        {
            // Unsubscribing first keeps later loads from adding duplicate radios to the width and
            // height panels.
            this.SystemsGrid.DataLoaded -= SystemsGrid_DataLoaded;

            // The cast throws if ItemsSource holds anything other than Doors; a null source leaves
            // both panels empty.
            var items = (IEnumerable<Door>)SystemsGrid.ItemsSource;
            if (items == null)
            {
                return;
            }

            var widthList = items.Select(d => d.Width);
            // Sorting before Distinct puts the radios in ascending order. For example, widths 36,
            // 30, 36, 0 become 0, 30, 36, and the 0 is skipped, so the panel gets the radios 30
            // and 36.
            foreach (var uniqueWidth in widthList.OrderBy(w => w).Distinct())
            {
                if (uniqueWidth > 0)
                {
                    WidthGroupPanel.Children.Add(CreateRadioButton(uniqueWidth, "WidthGroup", new RoutedEventHandler(WidthRadioButtonChecked)));
                }
            }

            var heightList = items.Select(d => d.Height);
            foreach (var uniqueHeight in heightList.OrderBy(h => h).Distinct())
            {
                if (uniqueHeight > 0)
                {
                    HeightGroupPanel.Children.Add(CreateRadioButton(uniqueHeight, "HeightGroup", new RoutedEventHandler(HeightRadioButtonChecked)));
                }
            }

            // Now that radios are available for checking based on the context filter we can check for it

            var contextFilter = ((DoorsViewModel)DataContext).ContextFilter;
            // The context filter is a Door whose property values say which radios to pre-check.
            if (contextFilter != null)
            {
                TryToApplyContextFilter(items, contextFilter);
            }
        }

        /// <summary>
        /// Narrows the set one property at a time. A property is applied only if some Door in the
        /// current set matches it; otherwise it is skipped, and later properties are tested against
        /// the set as it stood. For example, with Width 36 and Height 80, if no 36-wide Door is 80
        /// high, no height radio is checked, and Hinge is then matched among all 36-wide Doors.
        /// Each check raises Checked, which sets that column's grid filter.
        /// </summary>
        private void TryToApplyContextFilter(IEnumerable<Door> items, Door filter)
        {
            IEnumerable<Door> itemsToCheck = null;
            IEnumerable<Door> finalItems = items;

            itemsToCheck = finalItems.Where(d => d.Width == filter.Width);
            if (itemsToCheck.Any())
            {
                finalItems = itemsToCheck;
                // Width radios hold boxed floats, so they are matched with float as the type.
                CheckButtonInPanel<float>(WidthGroupPanel, filter.Width);
            }

            itemsToCheck = finalItems.Where(d => d.Height == filter.Height);
            if (itemsToCheck.Any())
            {
                finalItems = itemsToCheck;
                CheckButtonInPanel<float>(HeightGroupPanel, filter.Height);
            }

            itemsToCheck = finalItems.Where(d => d.Hinge == filter.Hinge);
            if (itemsToCheck.Any())
            {
                finalItems = itemsToCheck;
                // Hinge radios come from the XAML, and their content must be the exact hinge
                // string to be checked.
                CheckButtonInPanel<String>(HingeRadioButtonsPanel, filter.Hinge);
            }

            itemsToCheck = finalItems.Where(d => d.PivotType == filter.PivotType);
            if (itemsToCheck.Any())
            {
                finalItems = itemsToCheck;
                // The radio content is compared with the raw PivotType value here;
                // PivotFilterMapping is not consulted.
                CheckButtonInPanel<String>(PivotRadioButtonsPanel, filter.PivotType);
            }

            itemsToCheck = finalItems.Where(d => d.ClosureType == filter.ClosureType);
            if (itemsToCheck.Any())
            {
                finalItems = itemsToCheck;
                CheckButtonInPanel<String>(ClosureRadioButtonsPanel, filter.ClosureType);
            }
        }


        /// <summary>
        /// Content is stored as a boxed float so that SetFilterFloat's float? conversion succeeds.
        /// GroupName makes radios in the same group exclusive, so only one width and one height can
        /// be checked at a time.
        /// </summary>
        private static RadRadioButton CreateRadioButton(float distinctValue, string group, RoutedEventHandler checkedHandler, bool isChecked = false)
        {
            var radioButton = new RadRadioButton
            {
                Padding = new Thickness(15, 3, 15, 3),
                Margin = new Thickness(10, 3, 0, 0),
                Content = distinctValue,
                IsChecked = isChecked,
                GroupName = group
            };
            radioButton.SetValue(StyleManager.ThemeProperty, new Telerik.Windows.Controls.Windows8Theme());
            // The handler is attached after IsChecked is set in the initializer, so a button
            // created already checked does not apply a filter.
            radioButton.Checked += checkedHandler;

            return radioButton;
        }

        /// <summary>
        /// Each handler passes the Door property name, which must also be the grid column's key for
        /// the Columns lookup to find it.
        /// </summary>
        private void HingeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter(nameof(Door.Hinge), checkedRadioButton);
            }
        }

        private void StileRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter(nameof(Door.StileType), checkedRadioButton);
            }
        }


        private void ClosureRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter(nameof(Door.ClosureType), checkedRadioButton);
            }
        }

        private void SwingRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter(nameof(Door.Swing), checkedRadioButton);
            }
        }

        private void WidthRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilterFloat(nameof(Door.Width), checkedRadioButton);
            }
        }

        private void HeightRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilterFloat(nameof(Door.Height), checkedRadioButton);
            }
        }

        /// <summary>
        /// Notifications are suspended so that clearing the filter and setting its operator and
        /// value cause one refilter instead of several. The finally block resumes them even after
        /// the early return or a swallowed exception.
        /// </summary>
        private void SetFilterFloat(string columnName, RadRadioButton checkedRadioButton)
        {
            IColumnFilterDescriptor columnFilter = SystemsGrid.Columns[columnName].ColumnFilterDescriptor;
            columnFilter.SuspendNotifications();
            try
            {
                // A boxed float converts to a value; any other content gives null, and the column
                // filter is left untouched.
                float? distinctValue = checkedRadioButton.Content as float?;
                if (distinctValue == null)
                {
                    return;
                }

                // Clearing first drops any earlier value or distinct-value filter on this column,
                // so the new value replaces it rather than adding to it.
                columnFilter.Clear();
                OperatorValueFilterDescriptorBase filter = columnFilter.FieldFilter.Filter1;
                filter.Operator = FilterOperator.IsEqualTo;

                filter.Value = distinctValue;
            }
            catch (Exception ex)
            { }
            finally
            {
                columnFilter.ResumeNotifications();
            }
        }

        private void PivotRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter(nameof(Door.PivotType), checkedRadioButton, PivotFilterMapping);
            }
        }

        /// <summary>
        /// Same steps as SetFilterFloat, for string content. When a mapping is given and contains
        /// the radio's text, the mapped value is used; otherwise the text itself is. Non-string
        /// content returns before the column filter is cleared.
        /// </summary>
        private void SetFilter(string columnName, RadRadioButton checkedRadioButton, Dictionary<string,string> contentToFilterMapping = null)
        {
            IColumnFilterDescriptor columnFilter = SystemsGrid.Columns[columnName].ColumnFilterDescriptor;
            columnFilter.SuspendNotifications();
            try
            {
                string distinctValue = checkedRadioButton.Content as string;
                if (distinctValue == null)
                {
                    return;
                }

                columnFilter.Clear();
                OperatorValueFilterDescriptorBase filter = columnFilter.FieldFilter.Filter1;
                filter.Operator = FilterOperator.IsEqualTo;

                if (contentToFilterMapping != null && contentToFilterMapping.ContainsKey(distinctValue))
                {
                    filter.Value = contentToFilterMapping[distinctValue];
                }
                else
                {
                    filter.Value = distinctValue;
                }
            }
            catch (Exception ex)
            { }
            finally
            {
                columnFilter.ResumeNotifications();
            }
        }

        private void ClearQuickFilter()
        {
            UncheckAllButtonsInPanel(QuickFilterPanel);
        }

        /// <summary>
        /// Walks nested panels recursively and unchecks every radio it finds. Children that are
        /// neither radios nor panels are ignored.
        /// </summary>
        private static void UncheckAllButtonsInPanel(Panel panel)
        {
            foreach (var child in panel.Children)
            {
                RadRadioButton radioButtonChild = child as RadRadioButton;
                if (radioButtonChild != null)
                {
                    radioButtonChild.IsChecked = false;
                    continue;
                }

                Panel panelChild = child as Panel;
                if (panelChild != null)
                {
                    UncheckAllButtonsInPanel(panelChild);
                }
            }
        }

        /// <summary>
        /// Recursively checks every radio whose content is a T equal to the given value. The `is T`
        /// test skips radios with null or differently typed content, so a float value never matches
        /// a string radio.
        /// </summary>
        private void CheckButtonInPanel<T>(Panel panel, T contentToMatch)
        {
            foreach (var child in panel.Children)
            {
                RadRadioButton radioButtonChild = child as RadRadioButton;
                if (radioButtonChild != null)
                {
                    if (radioButtonChild.Content is T)
                    {
                        T content = (T)(radioButtonChild.Content);

                        if (content.Equals(contentToMatch))
                        {
                            radioButtonChild.IsChecked = true;
                        }
                    }
                    continue;
                }

                Panel panelChild = child as Panel;
                if (panelChild != null)
                {
                    CheckButtonInPanel<T>(panelChild, contentToMatch);
                }
            }
        }

    }
}
