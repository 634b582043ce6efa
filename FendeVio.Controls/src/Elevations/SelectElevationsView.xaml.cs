using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Services;


namespace FendeVio.Controls.Elevations
{
    /// <summary>
    /// Interaction logic for SelectElevationsView.xaml
    /// </summary>
    public partial class SelectElevationsView : UserControl
    {
        GridLayoutService gridLayoutService;
        const string LAYOUT_FILE_BASENAME = "Select Elevations List";

        public SelectElevationsView()
        {
            InitializeComponent();

            this.DataContextChanged += SelectElevationsView_DataContextChanged;

            gridLayoutService = new GridLayoutService(new FileService());
            try
            {
                // A false result means no saved layout was found, so the default sort by Code
                // ascending applies.
                if (!gridLayoutService.LoadLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME))
                {
                    // default the sort if there is no layout file present.
                    ElevationsGrid.SortDescriptors.Add(new Telerik.Windows.Data.SortDescriptor { Member = "Code", SortDirection = ListSortDirection.Ascending });
                }
            }
            catch (Exception)
            {
                // if there is a problem with loading the layout, just ignore it
            }
        }

        /// <summary>
        /// Saves the grid layout when the data context is cleared, which is taken as the view
        /// unloading.
        /// </summary>
        private void SelectElevationsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // is is being unloaded?
            if (e.NewValue == null)
            {
                gridLayoutService = new GridLayoutService(new FileService());
                try
                {
                    gridLayoutService.SaveLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                    // if there is a problem with saving the layout, just ignore it
                }
                // The parent window found here is never used.
                Window window = LogicalTreeHelper.GetParent(this) as Window;
            }
        }

        /// <summary>
        /// A grid's selected rows cannot be bound: the view model's SelectedElevations follows them.
        /// </summary>
        private void ElevationsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            var selected = ((SelectElevationsViewModel)DataContext).SelectedElevations;
            foreach (FendeVio.Entities.Elevation elevation in e.RemovedItems)
                selected.Remove(elevation);
            foreach (FendeVio.Entities.Elevation elevation in e.AddedItems)
                selected.Add(elevation);
        }
    }
}