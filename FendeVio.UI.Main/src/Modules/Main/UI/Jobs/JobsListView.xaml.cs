/*
 * Code-behind for a jobs grid that saves and restores the grid's layout, keeps quick filters and
 * their count in step with a view model, and passes grid events on to that view model. The
 * constructor wires the unload and load handlers, so the layout is restored from a file named by
 * LAYOUT_FILE_BASENAME once the grid has rendered, and written back when the control unloads. The
 * vendor, estimator and status combo boxes and the pinned checkbox each remove their own
 * FilterDescriptor before adding a new one. Each of them changes ActiveQuickFilterCount by the
 * number of descriptors it removed and added. Row counts, archive toggles, row-detail loading,
 * double-click selection and row edits go to JobsListViewModel, which most handlers cast straight
 * from a DataContext.
 */
using CalvaVex.MVVM.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Jobs
{
    public partial class JobsListView : UserControl, IClearFiltersHandler
    {
        /// <summary>
        /// Load and save both pass this base name, so a layout saved on unload is only found again
        /// on load while the two calls use the same value.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "JobsListView";
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        public JobsListView(IFileService fileService, IErrorLogger errorLogger)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;

            InitializeComponent();
            Unloaded += Control_Unloaded;
            RadGridView.Loaded += GridView_Loaded;
            // Listening on the grid's own Items collection, not the view model's source list,
            // means the counts are taken from what the grid holds after its own processing.
            RadGridView.Items.CollectionChanged += OnCollectionChanged;
        }


        private void OnCollectionChanged(object sender, EventArgs e)
        {
            // DataContext can still be null while the control is being set up; the update is then
            // skipped and happens on the next collection change.
            if (DataContext != null)
            {
                var vm = ((JobsListViewModel)DataContext);
                vm.DisplayedResults = RadGridView.Items.Count;
                vm.TotalResults = RadGridView.Items.TotalItemCount;
            }

        }

        /// <summary>
        /// Runs after the connection is established and all BindingSource are resolved to perform a layout restore.
        /// </summary>
        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // ESSENTIAL: Use Dispatcher to defer the layout restore until the UI is fully rendered. 
            // This prevents the error where the control tries to reference columns that aren't finished initializing.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A new GridLayoutService is built for each load and each save; the only things
                // shared between the two calls are the injected file service and error logger.
                var layoutService = new GridLayoutService(_fileService, _errorLogger);
                // Any exception while applying the stored layout is logged and swallowed, so the
                // grid stays usable with the layout its markup defines.
                try
                {
                    // 1. Load the layout (This calls RestoreState to apply filter/sort from the file)
                    layoutService.LoadLayoutFor(RadGridView, LAYOUT_FILE_BASENAME);
                }
                catch (Exception ex)
                {
                    // Log the failure but prevent crash
                    _errorLogger.Catch(ex);
                }

            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Saves the layout when the control is unloaded.
        /// </summary>
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded can fire more than once in WPF, for example when the control is moved to
            // another parent, and each time the current layout is written to the same file.
            var layoutService = new GridLayoutService(_fileService, _errorLogger);
            try
            {
                // 1. Save the layout (This calls SaveState to serialize current filter/sort to the file)
                layoutService.SaveLayoutFor(RadGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
                // A failed save is logged and swallowed so that unloading the view can't raise an
                // exception.
                _errorLogger.Catch(ex);
            }
        }


        /// <summary>
        /// Connects the search control to the grid, then waits until ContextIdle to focus it, so
        /// elements that are still being laid out don't take the focus away.
        /// </summary>
        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {

            SearchControl.CreateFilterDescriptor(RadGridView);
            // Focus the search control
            this.Dispatcher.BeginInvoke(new System.Action(() => { SearchControl.Focus(); }), System.Windows.Threading.DispatcherPriority.ContextIdle);




        }

        /// <summary>
        /// Picks the first default operator for a column's filter popup: Contains where the column
        /// offers it, otherwise IsEqualTo. If neither is offered, the control's own default stays.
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
        /// Makes the same operator choice as OnFilterOperatorsLoading for the pinned filter; the
        /// two handlers have to be kept the same by hand.
        /// </summary>
        private void OnPinnedFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs args)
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
        /// Replaces the vendor quick filter: every VendorName descriptor is removed, then one
        /// IsEqualTo descriptor is added for the selected vendor, or none if the selection was
        /// cleared.
        /// </summary>
        private void VendorComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (JobsListViewModel)DataContext;

            // RemoveAll returns how many descriptors it took out, so the quick-filter count can be
            // lowered by exactly that many.
            var maxToRemove = RadGridView.FilterDescriptors.RemoveAll(a => a is FilterDescriptor && (a as FilterDescriptor)?.Member == nameof(Models.Job.VendorName));
            //need these due to set filter in code. user would not get hurt by this.
            if (vm.ActiveQuickFilterCount >= maxToRemove)
            {
                vm.ActiveQuickFilterCount -= maxToRemove;
            }

            if (VendorComboBox.SelectedItem != null)
            {
                var newFilter = new FilterDescriptor
                {
                    Member = nameof(Models.Job.VendorName),
                    MemberType = typeof(string),
                    Operator = FilterOperator.IsEqualTo,
                };
                // SelectedItem is cast to Models.Vendor and its Name becomes the filter value, to
                // match the Job.VendorName member.
                var selectedRow = (Models.Vendor)VendorComboBox.SelectedItem;
                newFilter.Value = selectedRow.Name;
                RadGridView.FilterDescriptors.Add(newFilter);

                // Switching from one vendor to another removes 1 descriptor and adds 1, so the
                // count ends where it started.
                vm.ActiveQuickFilterCount++;
            }
        }
        private void EstimatorComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (JobsListViewModel)DataContext;
            // Same remove-then-add pattern as the vendor filter, keyed on the member name
            // "Estimator" given as a string literal.
            var maxToRemove = RadGridView.FilterDescriptors.RemoveAll(a => a is FilterDescriptor && (a as FilterDescriptor)?.Member == "Estimator");
            if (vm.ActiveQuickFilterCount >= maxToRemove)
            {
                vm.ActiveQuickFilterCount -= maxToRemove;
            }

            if (EstimatorsComboBox.SelectedItem != null)
            {
                var newFilter = new FilterDescriptor
                {
                    Member = "Estimator",
                    MemberType = typeof(string),
                    Operator = FilterOperator.IsEqualTo,
                };
                var selectedRow = EstimatorsComboBox.SelectedItem;
                // Unlike the vendor filter, the selected item itself is the filter value, so the
                // combo box items must compare equal to the Estimator values in the grid.
                newFilter.Value = selectedRow;
                RadGridView.FilterDescriptors.Add(newFilter);
                vm.ActiveQuickFilterCount++;
            }
        }

        private void StatusComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (JobsListViewModel)DataContext;
            // Same pattern again, keyed on "Status", with the selected status item used directly
            // as the value.
            var maxToRemove = RadGridView.FilterDescriptors.RemoveAll(a => a is FilterDescriptor && (a as FilterDescriptor)?.Member == "Status");
            if (vm.ActiveQuickFilterCount >= maxToRemove)
            {
                vm.ActiveQuickFilterCount -= maxToRemove;
            }


            if (StatusesComboBox.SelectedItem != null)
            {
                var newFilter = new FilterDescriptor
                {
                    Member = "Status",
                    MemberType = typeof(string),
                    Operator = FilterOperator.IsEqualTo,
                };
                var selectedRow = StatusesComboBox.SelectedItem;
                newFilter.Value = selectedRow;
                RadGridView.FilterDescriptors.Add(newFilter);
                vm.ActiveQuickFilterCount++;
            }
        }

        private async void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var vm = (JobsListViewModel)DataContext;
            // The row's job comes from the clicked checkbox's DataContext, not from the grid's
            // selection, so clicking a checkbox on an unselected row still acts on that row.
            var job = (JobListItem)((CheckBox)sender).DataContext;

            await vm.ToggleIsArchived(job);
        }

        private void GridContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var vm = (JobsListViewModel)RadGridView.DataContext;
            // The menu is only rebuilt when the right-click hit a row; a click anywhere else
            // leaves the previous ItemsSource in place.
            var row = GridContextMenu.GetClickedElement<GridViewRow>();

            if (row != null)
            {
                // Makes the clicked row the grid's SelectedItem before the menu shows, so the
                // selection matches the row under the pointer.
                RadGridView.SelectedItem = row.DataContext;

                var contextMenuItems = new List<ContextMenuItem>();

                var teamsSubItems =
                    new ObservableCollection<ContextMenuItem>();

                // Without any team links, one disabled placeholder item is shown so the "Send to
                // Team" submenu is never empty.
                if (vm.TeamLinks.Count > 0)
                {
                    teamsSubItems.AddRange(vm.TeamLinks.Select(l => new ContextMenuItem(l.TargetTeamName)));
                }
                else
                {
                    teamsSubItems.Add(new ContextMenuItem<FendeVio.Models.Teams.TeamLink>("No Linked Teams", null, null)
                    {
                        IsEnabled = false
                    });
                }

                contextMenuItems.Add(new ContextMenuItem("Send to Team")
                {
                    SubItems = teamsSubItems, IsEnabled = true
                });




                GridContextMenu.ItemsSource = contextMenuItems;
            }


        }

        private async void RadGridView_LoadingRowDetails(object sender, GridViewRowDetailsEventArgs e)
        {
            // e.Row is the GridViewRow being loaded
            var row = e.Row;
            
            var job = row?.DataContext as JobListItem;
            
            
            
            if (job != null)
            {
                // The two flags skip jobs whose elevations are already loaded or still loading, so
                // expanding the same row again doesn't start a second request.
                if (!job.ElevationsLoaded && !job.ElevationsLoading)
                {
                    await ((JobsListViewModel)this.DataContext).LoadElevationsForJobAsync(job);
                }
            }
        }

        private void RadGridView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var originalSender = e.OriginalSource as System.Windows.DependencyObject;
            if (originalSender == null)
                return;

            // Only handle rows inside this grid (prevents ElevationGrid child-DataGrids from triggering navigation)
            if (originalSender.ParentOfType<RadGridView>() != RadGridView)
                return;

            // Walks up from the clicked element to its row; double-clicks on headers or empty
            // space find no JobListItem and do nothing.
            var clickedRow = originalSender.ParentOfType<GridViewRow>();
            if (clickedRow?.DataContext is not JobListItem item)
                return;
            var vm = (JobsListViewModel)RadGridView.DataContext;
            // The selection comes from the row that was actually double-clicked, not from the
            // grid's current SelectedItem.
            vm.SelectedJob = item;
            vm.Select();
        }

        /// <summary>
        /// The event args go to EditCommand unchanged, so the command receives the edited row and
        /// whether the edit was committed or cancelled.
        /// </summary>
        private void RadGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            ((JobsListViewModel)RadGridView.DataContext).EditCommand.Execute(e);
        }

        /// <summary>
        /// Adds an IsPinned == true descriptor and counts it as one quick filter;
        /// CheckBox_Unchecked removes every IsPinned descriptor and subtracts the number it
        /// removed.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var vm = (JobsListViewModel)RadGridView.DataContext;

            var newFilter = new FilterDescriptor
            {
                Member = nameof(JobListItem.IsPinned),
                MemberType = typeof(bool),
                Operator = FilterOperator.IsEqualTo,
                Value = true
            };
            RadGridView.FilterDescriptors.Add(newFilter);

            vm.ActiveQuickFilterCount++;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var vm = (JobsListViewModel)RadGridView.DataContext;
            var maxToRemove = RadGridView.FilterDescriptors.RemoveAll(a => a is FilterDescriptor && (a as FilterDescriptor)?.Member == nameof(JobListItem.IsPinned));
            if (vm.ActiveQuickFilterCount >= maxToRemove)
            {
                vm.ActiveQuickFilterCount -= maxToRemove;
            }
        }

        public async void OnClearFilters()
        {
            // Clearing the descriptors first means the combo box handlers triggered by the resets
            // below find nothing to remove: RemoveAll returns 0, and because SelectedItem is null,
            // nothing is added.
            RadGridView.FilterDescriptors.Clear();

            var vm = (JobsListViewModel)RadGridView.DataContext;
            // IsInitilizing stays true while the controls and flags are reset, and the count is
            // then set to 0 directly instead of being tracked through the handlers.
            vm.IsInitilizing = true;
            VendorComboBox.SelectedItem = null;
            EstimatorsComboBox.SelectedItem = null;
            StatusesComboBox.SelectedItem = null;
            vm.ShowPinnedOnly = false;
            vm.ActiveQuickFilterCount = 0;
            vm.IsInitilizing = false;

            // The jobs are reloaded only after every quick filter, flag and count has been reset.
            await vm.LoadJobsData();
        }
    }
}
