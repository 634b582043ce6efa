/*
 * Connects a Telerik grid of door frames to radio-button quick filters and saves its column layout
 * between sessions. The constructor restores the saved layout and hooks grid events, and a
 * DataContext change to null writes the layout back. After the first data load, width and height
 * buttons are built from the distinct values in the items source. Checking a button replaces that
 * column's filter with a single condition. The clear button empties every grid filter and unchecks
 * the radio buttons inside the quick filter panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.Services;

namespace FendeVio.Controls.DoorFrames
{
    /// <summary>
    /// Interaction logic for DoorFramesView.xaml
    /// </summary>
    public partial class DoorFramesView : UserControl
    {
        /// <summary>
        /// Turns a FrameStyle button caption into the text the filter matches, so "Up &amp; Over"
        /// filters on "Up and Over". A caption that is not a key here is used as it stands.
        /// </summary>
        private Dictionary<string, string> FrameStyleMapping = new Dictionary<string, string>
        {
            { "Up & Over", "Up and Over" },  //Key= button content,     Value = value in table.
            { "H Type", "H Type" },          //Repeated for readability
            { "Transom", "Transom" },        //Repeated for readability
        };

        /// <summary>
        /// Does the same for PivotType: "Butt" becomes "Butt Hung", and any other pivot caption is
        /// filtered as written.
        /// </summary>
        private Dictionary<string, string> PivotFilterMapping = new Dictionary<string, string>
        {
            { "Butt", "Butt Hung" }
        };

        /// <summary>
        /// Used for both loading and saving, so the layout saved on close is the one restored when
        /// the view is next built.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "Door Frames List";

        private GridLayoutService gridLayoutService;

        public DoorFramesView() 
        {
            InitializeComponent();
            DataContextChanged += DoorFramesView_DataContextChanged;

            this.gridLayoutService = new GridLayoutService(new FendeVio.Services.FileService());
            // A failed load is swallowed, so a missing or unreadable layout file leaves the grid
            // with its default layout instead of stopping construction.
            try
            {
                this.gridLayoutService.LoadLayoutFor(this.SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (System.Exception ex)
            {
            }

            // Can't fire the command in the ViewModel because the grid isn't populated. Instead here we can just do it after the rendering has been done.
            this.SystemsGrid.FilterOperatorsLoading += this.SystemsGrid_FilterOperatorsLoading;
            this.SystemsGrid.DataLoaded += SystemsGrid_DataLoaded;
        }

        /// <summary>
        /// Runs as the grid prepares a column's filter menu and only presets the first operator
        /// offered. Description defaults to Contains, the four category columns default to
        /// StartsWith, and every other column keeps the grid's default.
        /// </summary>
        private void SystemsGrid_FilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs e)
        {
            // On load of the window we need to tweak some of the defaults. We can't do this in a command because the columns don't exist when they're created.
            if (e.Column.UniqueName == "Description")
            {
                e.DefaultOperator1 = FilterOperator.Contains;
            }
            else if (e.Column.UniqueName == "Hinge" || e.Column.UniqueName == "PivotType" || e.Column.UniqueName == "ClosureType" || e.Column.UniqueName == "FrameStyle")
            {
                e.DefaultOperator1 = FilterOperator.StartsWith;
            }
        }

        private void DoorFramesView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext is taken to mean the view is closing. The save error is swallowed
            // so that closing still goes ahead.
            if (e.NewValue == null)
            {
                // If we're closing out the view
                this.gridLayoutService = new GridLayoutService(new FendeVio.Services.FileService());
                try
                {
                    this.gridLayoutService.SaveLayoutFor(this.SystemsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (System.Exception ex)
                {
                }
            }
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // This removes every column filter, including one typed into a column's filter menu,
            // not just those set by the radio buttons.
            this.SystemsGrid.FilterDescriptors.Clear();
            ClearQuickFilter();
        }

        private void SystemsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (this.SystemsGrid.SelectedItem != null)
            {
                // The scroll is queued on the dispatcher rather than run at once, so it happens
                // after the current selection change has been handled.
                this.SystemsGrid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SystemsGrid.ScrollIntoViewAsync(this.SystemsGrid.SelectedItem, null);
                }));
            }
        }

        private void SystemsGrid_DataLoaded(object sender, EventArgs e)
        {
            // Detaching first means the buttons are built only once. A later reload would
            // otherwise add a second set of width and height buttons.
            this.SystemsGrid.DataLoaded -= SystemsGrid_DataLoaded;

            // Filter filters for the grid
            IEnumerable<FendeVio.Entities.DoorFrame> items = (IEnumerable<FendeVio.Entities.DoorFrame>)SystemsGrid.ItemsSource;

            // A null source gives no buttons, and because the handler is already detached they are
            // not built later.
            if (items == null) return;

            // The widths are sorted ascending and de-duplicated. For example, 900, 762, 900 and 0
            // give 0, 762 and 900; the zero is skipped below, leaving buttons 762 and 900.
            var distinctWidths = items
                .Select(d => d.Width)
                .OrderBy(w => w)  // Ascending order
                .Distinct();

            foreach (float distinctWidth in distinctWidths)
            {
                // A value of zero or less gets no button.
                if (distinctWidth > 0)
                {
                    // The shared group name makes width buttons exclude one another without
                    // affecting the height group.
                    WidthGroupPanel.Children.Add(CreateRadioButton(distinctWidth, "WidthGroup", WidthRadioButtonChecked));
                }
            }

            var distinctHeights = items
                    .Select(d => d.Height)
                    .OrderBy(w => w)  // Ascending order
                    .Distinct();

            foreach (float distinctHeight in distinctHeights)
            {
                if (distinctHeight > 0)
                {
                    HeightGroupPanel.Children.Add(CreateRadioButton(distinctHeight, "HeightGroup", HeightRadioButtonChecked));
                }
            }
        }

        //Consolidated function to create a RadRadioButton with consistent properties. Reduces redundancy
        private static RadRadioButton CreateRadioButton(float distinctValue, string group, RoutedEventHandler checkedHandler)
        {
            // Content holds the float itself rather than text. SetFilterFloat depends on this when
            // it reads the content back as float?.
            RadRadioButton radioButton = new RadRadioButton
            {
                Padding = new Thickness(15, 3, 15, 3),
                Margin = new Thickness(10, 3, 0, 0),
                Content = distinctValue,
                GroupName = group
            };

            // Sets the theme on each generated button in code, because these buttons are created
            // at run time.
            radioButton.SetValue(Telerik.Windows.Controls.StyleManager.ThemeProperty, new Telerik.Windows.Controls.Windows8Theme());
            radioButton.Checked += checkedHandler;

            return radioButton;
        }

#region RadioButton Checked events
        private void HingeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // A sender that is not a RadRadioButton is ignored, and the filter stays as it was.
            RadRadioButton checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter("Hinge", checkedRadioButton);
            }
        }

        private void ClosureRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadRadioButton checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter("ClosureType", checkedRadioButton);
            }
        }

        private void FrameStyleRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadRadioButton checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilter("FrameStyle", checkedRadioButton, this.FrameStyleMapping);
            }
        }

        private void WidthRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadRadioButton checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilterFloat("Width",checkedRadioButton);
            }
        }

        private void HeightRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadRadioButton checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                SetFilterFloat("Height", checkedRadioButton);
            }
        }

        /// <summary>
        /// Sets the column to one IsEqualTo condition on the button's number. Notifications are
        /// suspended so that the clear and the new value are applied as one change, and the finally
        /// block resumes them even after the early return.
        /// </summary>
        private void SetFilterFloat(string columnName, RadRadioButton checkedRadioButton)
        {
            IColumnFilterDescriptor filterDescriptor = SystemsGrid.Columns[columnName].ColumnFilterDescriptor;
            filterDescriptor.SuspendNotifications();
            try
            {
                // Content that is not a float returns before Clear, so the column keeps its
                // current filter.
                if ((checkedRadioButton.Content as float?).HasValue == false)
                    return;

                float radioButtonContent = checkedRadioButton.Content as float? ?? 0.0f;

                // Removes whatever filter the column had, so only the button's value applies
                // afterwards.
                filterDescriptor.Clear();

                OperatorValueFilterDescriptorBase c = filterDescriptor.FieldFilter.Filter1;
                c.Operator = FilterOperator.IsEqualTo;
                c.Value = radioButtonContent;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                filterDescriptor.ResumeNotifications();
            }
        }

        private void PivotRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadRadioButton checkedRadioButton = sender as RadRadioButton;
            if (checkedRadioButton != null)
            {
                // Apply the filter logic for the Pivot setting
                SetFilter("PivotType", checkedRadioButton, this.PivotFilterMapping);
            }
        }

        //Handles Text Setting
        private void SetFilter(string columnName, RadRadioButton checkedRadioButton, Dictionary<string, string> contentToFilterMapping = null)
        {
            // Works like SetFilterFloat but for text captions, with an optional caption-to-value
            // mapping.
            IColumnFilterDescriptor filter = this.SystemsGrid.Columns[columnName].ColumnFilterDescriptor;
            filter.SuspendNotifications();
            try
            {
                string radioButtonContent = checkedRadioButton.Content as string;
                // A caption that is not a string leaves the existing filter untouched.
                if (radioButtonContent == null)
                    return;

                filter.Clear();

                OperatorValueFilterDescriptorBase c = filter.FieldFilter.Filter1;

                if (columnName == "FrameStyle")
                {
                    // FrameStyle matches by prefix, so a stored value that starts with the mapped
                    // text still passes. The other columns need an exact match, so "Butt" on
                    // PivotType keeps only rows equal to "Butt Hung".
                    c.Operator = FilterOperator.StartsWith;
                }
                else
                {
                    c.Operator = FilterOperator.IsEqualTo;
                }

                // Use the mapping if it is provided, otherwise use the content of the button
                if (contentToFilterMapping != null && contentToFilterMapping.ContainsKey(radioButtonContent))
                {
                    // For example, a FrameStyle button labelled "Transom" maps to itself, while a
                    // caption missing from the mapping goes to the else branch unchanged.
                    c.Value = contentToFilterMapping[radioButtonContent];
                }
                else
                {
                    c.Value = radioButtonContent;
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Resuming here also covers the early return and swallowed errors, so the
                // descriptor is never left suspended.
                filter.ResumeNotifications();
            }
        }

#endregion

        private void ClearQuickFilter()
        {
            // Only buttons under QuickFilterPanel are reset. The grid filters themselves are
            // cleared by the caller.
            UncheckAllButtonsInPanel(QuickFilterPanel);
        }

        private static void UncheckAllButtonsInPanel(Panel panel)
        {
            // Recurses into nested panels so that grouped buttons are reached at any depth.
            // Children that are neither buttons nor panels are not searched.
            foreach (var child in panel.Children)
            {
                if (child is RadRadioButton radioButton)
                {
                    // Unchecking raises Unchecked, not Checked, so no filter handler runs and the
                    // filters just cleared stay cleared.
                    radioButton.IsChecked = false;
                }
                else if (child is Panel panelChild)
                {
                    UncheckAllButtonsInPanel(panelChild);
                }
            }
        }

    }
}
