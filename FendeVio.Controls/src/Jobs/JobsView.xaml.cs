using Telerik.Windows.Controls.GridView;
using FendeVio.Services;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System;

namespace FendeVio.Controls.Jobs
{
    /// <summary>
    /// Interaction logic for JobsView.xaml
    /// </summary>
    public partial class JobsView : UserControl
    {
        /// <summary>
        /// The base name of the layout file for this view. This trims away a lot of junk
        /// that we don't need to include in the file name.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "Jobs List";

        /// <summary>
        /// Used for loading/saving our grid layout
        /// </summary>
        private GridLayoutService gridLayoutService;

        public JobsView()
        {
            InitializeComponent();

            // Hook when our view is about to be removed from visual tree
            this.DataContextChanged += JobsView_DataContextChanged;

            // Load our saved layout
            gridLayoutService = new GridLayoutService(new FileService());
            try
            {
                // The layout is saved under this fixed base name, so renaming it loses users'
                // saved layouts.
                var loaded = gridLayoutService.LoadLayoutFor(JobsGrid, LAYOUT_FILE_BASENAME);

                // If we didn't load a user-saved layout above, then configure the SortDescriptors
                // to sort by date modified by default
                if (!loaded)
                {
                    // Newest first, using the LastModified member of the bound items.
                    JobsGrid.SortDescriptors.Add(new Telerik.Windows.Data.SortDescriptor { Member = "LastModified", SortDirection = ListSortDirection.Descending });
                }
            }
            catch (Exception) 
            {
                // Allow execution to continue.  The corruption may only be with what was loaded from
                // the saved layout, so we can still move forward with what defaults we've got.
            }
        }

        /// <summary>
        /// Hook to when the DataContext is set to Null
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JobsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Check if the data context has been nulled
            if (e.NewValue == null)
            {
                // Save our grid's layout at this point, just before the view is removed from visual tree
                gridLayoutService = new GridLayoutService(new FileService());
                // A failed save must not stop the view from being torn down.
                try
                {
                    gridLayoutService.SaveLayoutFor(JobsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                    // Allow execution to continue
                }
            }
        }

        private void JobsGrid_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {

            if (JobsGrid.SelectedItem != null)
            {
                // Scrolling is deferred through the dispatcher so it runs after the grid finishes
                // handling the selection change.
                JobsGrid.Dispatcher.BeginInvoke(new Action(() => {
                    JobsGrid.ScrollIntoViewAsync(JobsGrid.SelectedItem, null);
                }));
            }
        }
        public void Close()
        {
            // Unlike the DataContext save, exceptions here reach the caller.
            gridLayoutService.SaveLayoutFor(JobsGrid, LAYOUT_FILE_BASENAME);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only filters are cleared; sorting and column layout stay as they are.
            JobsGrid.FilterDescriptors.Clear();
        }
    }
}
