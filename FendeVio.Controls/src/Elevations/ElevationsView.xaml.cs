/*
 * Code-behind for the elevations grid that keeps its layout between sessions through
 * GridLayoutService under the base name "Elevations List". The constructor restores a saved
 * layout, and only when none is restored does it sort by LastModified, newest first. The layout is
 * written back both from Close and when the data context is cleared. Selecting a row scrolls it
 * into view, and the two buttons clear the grid filters or run the grid's Delete command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using FendeVio.Services;

namespace FendeVio.Controls.Elevations {
    /// <summary>
    /// Interaction logic for ElevationsView.xaml
    /// </summary>
    public partial class ElevationsView {
        private GridLayoutService gridLayoutService;
        private const string LAYOUT_FILE_BASENAME = "Elevations List";

        public ElevationsView() {
            InitializeComponent();



            DataContextChanged += ElevationsView_DataContextChanged;

            gridLayoutService = new GridLayoutService(new FileService());
            try {
                // The default sort is added only when LoadLayoutFor reports false, so it is not
                // layered on top of a restored layout.
                var isLayoutRestored = gridLayoutService.LoadLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME);
                if (!isLayoutRestored) {
                    ElevationsGrid.SortDescriptors.Add(new SortDescriptor { 
                        Member = "LastModified", 
                        SortDirection = System.ComponentModel.ListSortDirection.Descending 
                    });
                }
            } catch (Exception ex) {

            }
        }

        private void ElevationsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // When the data context is cleared, the current layout is saved using a fresh service
            // instance.
            if (e.NewValue == null) {
                gridLayoutService = new GridLayoutService(new FileService());
                try {
                    gridLayoutService.SaveLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME);
                } catch (Exception ex) {

                }
            }
        }

        private void ElevationsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e) {
            if(ElevationsGrid.SelectedItem != null) {
                // Scrolling is queued on the dispatcher so it runs after the selection change has
                // finished.
                ElevationsGrid.Dispatcher.BeginInvoke(new Action(() => 
                    ElevationsGrid.ScrollIntoViewAsync(ElevationsGrid.SelectedItem)));
            }
        }

        public void Close() {
            gridLayoutService.SaveLayoutFor(ElevationsGrid, LAYOUT_FILE_BASENAME);
        }

        private void ClearFilter_Click(object sender, RoutedEventArgs e) {
            try {
                ElevationsGrid.FilterDescriptors.Clear();
            } catch (Exception ex) {

            }
        }

        private void Deleted_Click(object sender, RoutedEventArgs e) {
            try{
                // Queuing Delete as a pending command and then executing it runs the grid's
                // built-in delete.
                ElevationsGrid.PendingCommands.Add(RadGridViewCommands.Delete);
                ElevationsGrid.ExecutePendingCommand();
            } catch (Exception ex) {

            } 
        }
    }
}
