/*
 * Code-behind for the vendor catalog grid, which keeps the grid's column layout across sessions
 * and handles a few toolbar and popup actions. The constructor restores the layout stored under
 * "Vendor List". The layout is saved back either when the control's DataContext becomes null or
 * when Close is called. Layout failures during load and during the DataContext-triggered save are
 * caught and ignored. Selecting a row scrolls it into view, one button clears every grid filter,
 * and another closes the download hint popup.
 */
using Telerik.Windows.Controls.GridView;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;
using FendeVio.UIFramework.Dialogs;

using FendeVio.Services;
using FendeVio.Entities;

namespace FendeVio.Controls.Vendors
{
    /// <summary>
    /// Interaction logic for VendorListView.xaml
    /// </summary>
	public partial class VendorListView : UserControl
	{
        /// <summary>
        /// Reassigned with a new instance just before the DataContext-triggered save.
        /// </summary>
        private GridLayoutService gridLayoutService;

        /// <summary>
        /// Load and both save paths use this one base name, so they read and write the same stored
        /// layout.
        /// </summary>
        const string LAYOUT_FILE_BASENAME = "Vendor List";

        public VendorListView()
		{
			this.InitializeComponent();
            // A DataContext change to null is the only trigger, other than an explicit Close, that
            // saves the layout.
            this.DataContextChanged += DataContextChangedHandler;

            gridLayoutService = new GridLayoutService(new FileService());
            //	Loading the current vendor list layout
            try
            {
                // If loading throws, the grid keeps the layout defined in its XAML.
                gridLayoutService.LoadLayoutFor(CatalogsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception) { }

        }

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            //	Workaround a bug: this will save the layout when the window is closing
            if (e.NewValue == null)
            {
                gridLayoutService = new GridLayoutService(new FileService());

                //	Saving the current vendor list layout
                try
                {
                    gridLayoutService.SaveLayoutFor(CatalogsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception) { }
            }
        }

        private void CatalogsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (CatalogsGrid.SelectedItem != null)
            {
                // The scroll is queued on the dispatcher so it runs after the selection change
                // completes, and it reads SelectedItem again when it runs.
                CatalogsGrid.Dispatcher.BeginInvoke(new Action(() => this.CatalogsGrid.ScrollIntoViewAsync(this.CatalogsGrid.SelectedItem)));
            }
        }

        public void Close()
        {
            // Unlike the DataContext-triggered save, this save lets exceptions reach the caller.
            gridLayoutService.SaveLayoutFor(CatalogsGrid, LAYOUT_FILE_BASENAME);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CatalogsGrid.FilterDescriptors.Clear();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            //  Close the Vendor Downloads hint popup
            DownloadCatalogsPopup.IsOpen = false;
        }
    }
}
