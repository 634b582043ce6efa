/*
 * Code-behind for the framing systems grid, which restores the grid's layout from a named layout
 * file when the control is built and writes it back when its DataContext is cleared. Both file
 * operations go through a GridLayoutService over a FileService, and any exception they throw is
 * discarded so the view carries on. The other handlers clear the grid's filters and scroll the
 * selected row into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls.GridView;
using FendeVio.Entities;
using FendeVio.Services;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Interaction logic for FramingSystemsView.xaml
    /// </summary>
    public partial class FramingSystemsView : UserControl
    {
        private const string LAYOUT_FILE_BASENAME = "Framing Systems List";
        private GridLayoutService gridLayoutService;

        public FramingSystemsView()
        {
            InitializeComponent();

            this.DataContextChanged += FramingSystemsView_DataContextChanged;

            this.gridLayoutService = new GridLayoutService(new FileService());
            try
            {
                // Runs after InitializeComponent because SystemsGrid must exist before its layout
                // can be applied.
                this.gridLayoutService.LoadLayoutFor(this.SystemsGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception)
            {
            }
        }

        private void FramingSystemsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                // The user is switching away from this view. Save grid layout details.
                this.gridLayoutService = new GridLayoutService(new FileService());
                try
                {
                    // Saves under the same LAYOUT_FILE_BASENAME used when loading, so the next
                    // construction reads back this layout.
                    this.gridLayoutService.SaveLayoutFor(this.SystemsGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                }
            }
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            this.SystemsGrid.FilterDescriptors.Clear();
        }

        private void SystemsGrid_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            // A cleared selection leaves SelectedItem null and is skipped; otherwise the scroll is
            // queued on the grid's dispatcher so it runs after this event returns.
            if (this.SystemsGrid.SelectedItem != null)
            {
                this.SystemsGrid.Dispatcher.BeginInvoke(() =>
                {
                    this.SystemsGrid.ScrollIntoViewAsync(this.SystemsGrid.SelectedItem, null);
                });
            }
        }
    }
}
