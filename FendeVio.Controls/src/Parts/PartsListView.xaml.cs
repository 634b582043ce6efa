/*
 * Code-behind for the parts grid. It restores the saved column layout at construction and saves it
 * when the DataContext is cleared. On receiving a PartsListViewModel, it hooks the parent window's
 * ContentRendered event; on the first render it builds one price column per finish and focuses the
 * search box, and later Finishes changes rebuild those columns. Grid events pass committed row
 * edits and deletions to the view model, ask for confirmation before deleting, keep the selected
 * row in view and write the grid's items to a CSV file on the desktop.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls.GridView;
using FendeVio.Controls.Behaviors;
using FendeVio.Entities;
using System.Collections.Generic;
using System.Windows.Data;
using FendeVio.Services;
using Telerik.Windows.Controls;
using System.Windows;
using Telerik.Windows.Data;

namespace FendeVio.Controls.Parts
{
    public partial class PartsListView : UserControl
    {
        private PartsListViewModel vm;
        private GridLayoutService gridLayoutService;
        /// <summary>
        /// Set on the first ContentRendered; finish columns are not changed before then.
        /// </summary>
        private bool contentHasRendered = false;
        /// <summary>
        /// Base name passed to the layout service for both loading and saving.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = @"Part List";

        public PartsListView()
        {
            // Required to initialize variables
            var contextMenu = new RadContextMenu();
            var filteredItems = new GridViewFilteredItemsBehavior();

            InitializeComponent();
            this.DataContextChanged += PartsListView_DataContextChanged;
            gridLayoutService = new GridLayoutService(new FileService());
            // Any load failure is ignored, and the grid keeps the columns declared in XAML.
            try
            {
                gridLayoutService.LoadLayoutFor(PartsListGrid, LAYOUT_FILE_BASENAME);
            }
            catch (Exception)
            {
            }
        }

        private void PartsListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                //saving the layout when the data context goes away so it happens just once
                gridLayoutService = new GridLayoutService(new FileService());
                try
                {
                    gridLayoutService.SaveLayoutFor(PartsListGrid, LAYOUT_FILE_BASENAME);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Precondition: the logical parent must be a Window, since this cast throws for
                // anything else.
                var window = (System.Windows.Window)LogicalTreeHelper.GetParent(this);
                window.ContentRendered += Window_ContentRendered;
                vm = this.DataContext as PartsListViewModel;
                if (vm == null) { return; }
                vm.PropertyChanged += Vm_PropertyChanged;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                // ContentRendered can fire more than once; this flag limits column building and
                // focusing to the first time.
                if (contentHasRendered == true)
                {
                    return;
                }
                contentHasRendered = true;
                UpdateFinishColumnsInGrid(vm);
                // The search panel and its text box are template children, found by walking the
                // grid's visual tree once it has rendered.
                var searchpanel = PartsListGrid.ChildrenOfType<GridViewSearchPanel>().FirstOrDefault();
                var filterTextBox = searchpanel.ChildrenOfType<System.Windows.Controls.TextBox>().FirstOrDefault();
                filterTextBox.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes before the first render are skipped; the ContentRendered handler then builds
            // the columns from the current list.
            if (e.PropertyName == "Finishes" && contentHasRendered==true)
            {
                UpdateFinishColumnsInGrid(sender);
            }
        }

        private void UpdateFinishColumnsInGrid(object sender)
        {
            // The sender is the view model itself, whether it comes from the PropertyChanged event
            // or is passed directly.
            var vm = (PartsListViewModel)sender;
            if (vm.Finishes != null)
            {
                // Old finish columns are removed first so a reload does not duplicate them.
                RemoveFinishColumns();
                AddFinishColumns(vm);
            }
            else
            {
                RemoveFinishColumns();
            }
        }

        private void RemoveFinishColumns()
        {
            // The i-- after RemoveAt rechecks the column that shifted into slot i; for example,
            // with FINISH_A at 3 and FINISH_B at 4, removing 3 moves B to 3, which is then removed
            // as well.
            for (var i = 0; i < PartsListGrid.Columns.Count; i++)
            {
                if (PartsListGrid.Columns[i].UniqueName.StartsWith("FINISH_"))
                {
                    PartsListGrid.Columns.RemoveAt(i);
                    i--;
                }
            }
        }

        private void AddFinishColumns(PartsListViewModel vm)
        {
            // New columns are placed after PackageQuantity; if that column is missing, this line
            // throws and no finish columns are added.
            int displayIndex = PartsListGrid.Columns["PackageQuantity"].DisplayIndex;
            var finishes = vm.Finishes;
            for (int i = 0; i < finishes.Count; i++)
            {
                var name = finishes[i].Name;
                var index = finishes[i].Index;
                // Blank names and the NoFinish entry get no column.
                if (string.IsNullOrEmpty(name) || name == "NoFinish") {
                    continue;
                }
                try
                {
                    var columns = PartsListGrid.Columns;
                    var col = new GridViewDataColumn();
                    col.Header = name;
                    // The Tag holds the entry's position in the finish list.
                    col.Tag = i;
                    // RemoveFinishColumns finds these columns by the FINISH_ prefix.
                    col.UniqueName = "FINISH_" + name;
                    // Binds to the part's Price property numbered by the finish Index; for
                    // example, Index 3 shows Price3 formatted as currency.
                    col.DataMemberBinding = new Binding(string.Format("Price{0}", index));
                    col.DataFormatString = "{0:C}";
                    // Uses the list position rather than a count of added columns, so a skipped
                    // finish leaves a gap: with PackageQuantity at 5, entries 0 and 2 land at 6
                    // and 8.
                    col.DisplayIndex = displayIndex + 1 + i;
                    columns.Add(col);
                }
                catch (Exception ex)
                {
                    // A failing column is reported and skipped, and the remaining columns are
                    // still added.
                    System.Windows.MessageBox.Show("Issue adding finish price column '" + name + "' to the grid: " + ex.Message, "Error Loading Finishes");
                }
            }
        }

        private void PartsListGrid_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            // Only committed edits go to the view model; cancelled ones are dropped.
            if (e.EditAction == GridViewEditAction.Commit)
            {
                var part = (PartLineItem)e.NewData;
                vm.CommitRow(part);
            }
        }

        private void ClearFilterButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PartsListGrid.FilterDescriptors.Clear();
        }

        private void PartsListGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (PartsListGrid.SelectedItem != null)
            {
                // The dispatcher defers the scroll until the selection change has been processed.
                this.PartsListGrid.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        PartsListGrid.ScrollIntoViewAsync(this.PartsListGrid.SelectedItem);
                    })
                );
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ExportCsv();
        }
        private void ExportCsv()
        {
            try
            {
                // With skipHeader set to true, the file holds only data rows.
                var content = PartsListGrid.ToCsv(PartsListGrid.Items, skipHeader: true);
                // The file name is fixed, so every export targets the same test.csv on the
                // desktop.
                new FileService().WriteAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "test.csv"), content);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void PartsListGrid_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            // Any answer other than Yes cancels the delete, so the grid keeps the rows.
            var result = System.Windows.MessageBox.Show("Delete selected part(s)?", "Confirm Delete", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after the grid has removed the rows and asks the view model to delete its selected
        /// items.
        /// </summary>
        private void PartsListGrid_Deleted(object sender, GridViewDeletedEventArgs e)
        {
            try
            {
                vm.DeleteSelectedItems();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
