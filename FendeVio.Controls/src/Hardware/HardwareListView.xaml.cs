/*
 * Code-behind for the hardware grid, which restores a saved column layout when it is built and
 * saves it again when Close is called. Once its DataContext is a HardwareListViewModel, the view
 * listens for that model's Finishes property and rebuilds one currency price column per named
 * finish, placed after the PackageQuantity column. Committed row edits and selection changes go
 * back to the view model, and the grid can also be exported to CSV or have its filters cleared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Entities;
using FendeVio.Services;

namespace FendeVio.Controls.Hardware
{
    /// <summary>
    /// Interaction logic for HardwareListView.xaml
    /// </summary>
    public partial class HardwareListView
    {
        /// <summary>
        /// Loading in the constructor and saving in Close both use this base name, so they must
        /// match.
        /// </summary>
        const string LAYOUT_FILE_BASENAME = "Hardware List";
        HardwareListViewModel vm;
        GridLayoutService gridLayoutService;

        public HardwareListView()
        {
            InitializeComponent();

            DataContextChanged += PartsListView_DataContextChanged;

            gridLayoutService = new GridLayoutService(new FileService());
            try
            {
                gridLayoutService.LoadLayoutFor(HardwareGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception) {}
        }

        void PartsListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext leaves vm null, so finish columns are never rebuilt and a
            // committed row edit has no view model to call.
            vm = DataContext as HardwareListViewModel;
            if (vm == null) return;

            vm.PropertyChanged += Vm_PropertyChanged;
        }

        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Finishes")
            {
                UpdateFinishColumnsInGrid(sender);
            }
        }

        void UpdateFinishColumnsInGrid(object sender)
        {
            // The sender is the view model that raised PropertyChanged.
            var viewModel = (HardwareListViewModel)sender;

            if (viewModel.Finishes != null)
            {
                // Old finish columns are removed first, so a changed finish list does not leave
                // duplicate columns behind.
                RemoveFinishColumns();
                AddFinishColumns(viewModel);
            }
            else
            {
                RemoveFinishColumns();
            }
        }

        void RemoveFinishColumns()
        {
            for (var i = 0; i < HardwareGrid.Columns.Count; i++)
            {
                if (HardwareGrid.Columns[i].UniqueName.StartsWith("FINISH_"))
                {
                    HardwareGrid.Columns.RemoveAt(i);
                    // Stepping back rechecks the column that moved into slot i, so adjacent finish
                    // columns at 3 and 4 are both removed.
                    i--;
                }
            }
        }

        void AddFinishColumns(HardwareListViewModel vm)
        {
            var quantityIndex = HardwareGrid.Columns["PackageQuantity"].DisplayIndex;
            var finishes = vm.Finishes;

            for (var i = 0; i < finishes.Count; i++)
            {
                var name = finishes[i].Name;
                var index = finishes[i].Index;

                // A skipped entry still advances i, so it leaves a gap: with quantity at 4 and
                // "NoFinish" at position 1, positions 0 and 2 get display indexes 5 and 7.
                if (string.IsNullOrEmpty(name) || name == "NoFinish")
                    continue;

                try
                {
                    Telerik.Windows.Controls.GridViewColumnCollection columns = HardwareGrid.Columns;
                    GridViewDataColumn column = new GridViewDataColumn();
                    column.Header = name;
                    column.Tag = i;
                    column.UniqueName = "FINISH_" + name;
                    // The binding uses the finish's own Index, not its loop position, so Index 3
                    // binds "Price3", while Tag holds the loop position.
                    column.DataMemberBinding = new Binding(String.Format("Price{0}", index));
                    column.DataFormatString = "{0:C}";
                    column.DisplayIndex = quantityIndex + i + 1;
                    columns.Add(column);
                }
                catch (Exception ex)
                {
                    // A failure is reported for this finish only, and the loop continues with the
                    // next finish.
                    MessageBox.Show("Issue adding finish price column '" + name + "' to the grid: " + ex.Message, "Error Loading Finishes");
                }
            }
        }

        private void HardwareGrid_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            if (e.EditAction == GridViewEditAction.Commit)
            {
                try
                {
                    // CommitRow throws for a row whose PartID is 0, and that message is shown
                    // here.
                    vm.CommitRow((HardwarePartListItem)e.NewData);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void HardwareGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // A grid's selected rows cannot be bound: the view model's SelectedParts follows them.
            var selected = ((HardwareListViewModel)DataContext).SelectedParts;
            foreach (HardwarePartListItem part in e.RemovedItems)
                selected.Remove(part);
            foreach (HardwarePartListItem part in e.AddedItems)
                selected.Add(part);

            if (HardwareGrid.SelectedItem != null)
            {
                // BeginInvoke queues the scroll on the dispatcher, so it runs after this selection
                // handler has returned.
                HardwareGrid.Dispatcher.BeginInvoke(() => HardwareGrid.ScrollIntoViewAsync(HardwareGrid.SelectedItem));
            }
        }

        public void Close()
        {
            // The layout is only kept if the owner calls Close.
            gridLayoutService.SaveLayoutFor(HardwareGrid, LAYOUT_FILE_BASENAME);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ExportCsv();
        }

        void ExportCsv()
        {
            try
            {
                var csv = HardwareGrid.ToCsv(HardwareGrid.Items, true);
                // The CSV goes to a fixed file name in the user's desktop folder, and any error is
                // shown in a message box.
                new FileService().WriteAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "test.csv"), csv);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            HardwareGrid.FilterDescriptors.Clear();
        }
    }
}
