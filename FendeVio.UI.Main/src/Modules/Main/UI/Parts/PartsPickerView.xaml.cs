/*
 * Drives a parts grid for a PartsPickerViewModel. It keeps the view model's shown and total counts
 * in step with the grid. It switches obsolete parts on when a search finds nothing else, and off
 * again once non-obsolete rows match. It builds one read-only or editable price column per finish
 * from the view model's Finishes. It arranges columns from JSON layouts so the finish block sits
 * directly before "Stock Length", and loads row thumbnails on demand. The flags _isInitializing,
 * _isProcessing, _gridLoaded, finishesLoaded, _arrangedWithFinishes and _isDisposed are shared
 * across these paths and gate which handlers do any work.
 */
using CalvaVex.MVVM.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Data;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.UI.Common.Behaviors;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Utils;
using Finish = FendeVio.Models.Finish;

namespace FendeVio.Modules.Main.UI.Parts
{
    public partial class PartsPickerView : UserControl, IClearFiltersHandler
    {
        /// <summary>
        /// Basename of the picker layout file, which browse layouts also fall back to as a template
        /// when their own saved order is unusable.
        /// </summary>
        private const string LAYOUT_FILE_BASENAME = "PartsPickerView";
        /// <summary>
        /// Unique name of the column that the finish price block is placed directly before; when no
        /// column has this name, the block goes to the end.
        /// </summary>
        private const string StockLengthColumnName = "Stock Length";
        /// <summary>
        /// Every generated finish column's UniqueName starts with this prefix; removal, ordering
        /// and contiguity checks all identify finish columns by it.
        /// </summary>
        private const string FinishColumnPrefix = "FINISH_";
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IThumbnailRequestCoordinator _thumbnailCoordinator;
        private readonly IThemeManager _themeManager;
        /// <summary>
        /// Coalesces bursts of collection changes, such as one per keystroke, into a single
        /// obsolete-parts check 500 ms after the last one.
        /// </summary>
        private readonly DebounceDispatcher _partsFilterDebouncer = new();
        /// <summary>
        /// Count of one: at most one obsolete-parts check runs at a time, and a check that cannot
        /// enter immediately is dropped rather than queued.
        /// </summary>
        private readonly SemaphoreSlim _autoDetectSemaphore = new(1, 1);
        private bool _hasShownObsoleteToast;
        private bool _isProcessing;
        /// <summary>
        /// Search text length recorded when obsolete parts were switched on; a later check only
        /// considers switching them off once the length differs from this.
        /// </summary>
        private int _searchLengthWhenObsoleteEnabled;
        /// <summary>
        /// Set once finish columns have been built; together with _finishColumnSignature it lets an
        /// unchanged Finishes notification skip the rebuild.
        /// </summary>
        private bool finishesLoaded;
        /// <summary>
        /// Set by both grid loaded handlers; column layout passes do nothing until it is true.
        /// </summary>
        private bool _gridLoaded;
        /// <summary>
        /// Becomes true only after a layout pass ran with finish columns present; from then on
        /// layout passes are skipped and rebuilt finish columns are just moved before Stock Length.
        /// </summary>
        private bool _arrangedWithFinishes;
        /// <summary>
        /// Text built by FinishColumnSignature for the finishes currently shown as columns; null
        /// when none are shown.
        /// </summary>
        private string? _finishColumnSignature;
        /// <summary>
        /// Starts true and is cleared the first time the view model reports IsBusy as false, so
        /// loading the initial data never triggers the obsolete-parts logic.
        /// </summary>
        private bool _isInitializing = true;

        public PartsPickerView(IFileService fileService, IErrorLogger errorLogger,
            IThumbnailRequestCoordinator thumbnailCoordinator, IThemeManager themeManager)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            _thumbnailCoordinator = thumbnailCoordinator;
            _themeManager = themeManager;
            // Unsubscribed again in Control_Unloaded.
            _themeManager.ThemeChanged += ThemeManager_ThemeChanged;

            InitializeComponent();

            // Direct cast: DataContext must be a PartsPickerViewModel once InitializeComponent
            // returns, otherwise the PropertyChanged subscription below throws.
            var vm = (PartsPickerViewModel)DataContext;

            Unloaded += Control_Unloaded;
            // GridView_Loaded only sets _gridLoaded; the filter and layout setup lives in
            // OnGridViewLoaded.
            PickerViewGridView.Loaded += GridView_Loaded;

            // Every change to the grid's items refreshes the counts and may schedule the
            // obsolete-parts check.
            PickerViewGridView.Items.CollectionChanged += OnCollectionChanged;

            // Rows load their thumbnails when they are realised and cancel pending requests when
            // they are unloaded.
            PickerViewGridView.RowLoaded += PickerViewGridView_RowLoaded;
            PickerViewGridView.RowUnloaded += PickerViewGridView_RowUnloaded;

            vm.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnCollectionChanged(object? sender, EventArgs e)
        {
            // Counts are updated on every change, including during initialisation; only the
            // obsolete check is held back.
            if (DataContext is not null && !_isDisposed)
            {
                PartsPickerViewModel vm = (PartsPickerViewModel)DataContext;

                vm.DisplayedResults = PickerViewGridView.Items.Count;
                vm.TotalResults = PickerViewGridView.Items.TotalItemCount;

                // Changes raised while a check is running come from that check enabling or
                // resetting obsolete filtering, so they must not schedule another check.
                if (_isInitializing || _isProcessing)
                    return;

                _partsFilterDebouncer.Debounce(500, () =>
                {
                    // Background priority lets pending layout and rendering finish first, so Items
                    // reflects the new filter when the check reads it.
                    Dispatcher.BeginInvoke(new Action(() =>
                        CheckAndAutoEnableObsoleteParts()
                    ), System.Windows.Threading.DispatcherPriority.Background);
                });
            }
        }

        private async void CheckAndAutoEnableObsoleteParts()
        {
            // The semaphore is disposed on unload, so this test has to come before WaitAsync,
            // which would throw on a disposed semaphore.
            if (_isDisposed) return;
            // WaitAsync(0) returns false at once when another check holds the semaphore; that
            // check already covers the current state.
            if (!(await _autoDetectSemaphore.WaitAsync(0))) return;
            try
            {
                // Checked again after entering, since unloading can happen between scheduling and
                // running.
                if (_isDisposed || DataContext == null) return;
                // Set before any view model call, so the item changes those calls cause are
                // ignored by OnCollectionChanged until the finally block.
                _isProcessing = true;
                var vm = (PartsPickerViewModel)DataContext;

                // The job parts viewer never changes obsolete filtering.
                if (vm.Mode == PartsPickerMode.JobPartsViewer)
                {
                    return;
                }

                // Empty result: obsolete parts are switched on only if there is search text, they
                // are currently hidden, and the source contains some.
                if (PickerViewGridView.Items.Count == 0)
                {
                    if (!string.IsNullOrWhiteSpace(SearchControl.SearchText))
                    {
                        if (!vm.IncludeObsoletePartsInResults &&
                            vm.HasObsoletePartsInSource())
                        {
                            await vm.EnableObsoletePartsInResults();
                            // Example: "bracket" matches nothing, obsolete parts are switched on
                            // and 7 is stored; typing on to "bracke" gives length 6, so the next
                            // check may switch them off again.
                            _searchLengthWhenObsoleteEnabled =
                                SearchControl.SearchText?.Length ?? 0;

                            // The warning appears at most once until filtering is reset, and only
                            // if switching obsolete parts on actually produced rows.
                            if (!_hasShownObsoleteToast &&
                                PickerViewGridView.Items.Count > 0)
                            {
                                vm.QuickToaster?.ShowWarning("Search Matches Only Obsolete Marked Parts. Right click a part to report it as not obsolete.");
                                _hasShownObsoleteToast = true;
                            }
                        }
                    }
                }
                else
                {
                    if (vm.IncludeObsoletePartsInResults &&
                        PickerViewGridView.Items.Count > 0)
                    {
                        var searchTextLength = SearchControl.SearchText?.Length ?? 0;

                        // Only a change in search text length counts as a new search here.
                        if (searchTextLength != _searchLengthWhenObsoleteEnabled)
                        {
                            var hasNonObsoleteMatches = false;
                            // Stops at the first non-obsolete row; one is enough to show obsolete
                            // parts are no longer needed.
                            foreach (var item in PickerViewGridView.Items)
                            {
                                if (item is PartsPickerDataRow row && !row.IsObsolete)
                                {
                                    hasNonObsoleteMatches = true;
                                    break;
                                }
                            }

                            if (hasNonObsoleteMatches)
                            {
                                // Clearing both tracking fields lets a later empty search switch
                                // obsolete parts on again and show the warning again.
                                await vm.ResetObsoletePartsFiltering();
                                _searchLengthWhenObsoleteEnabled = 0;
                                _hasShownObsoleteToast = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger?.Catch(ex);
            }
            finally
            {
                _isProcessing = false;
                // Releasing a disposed SemaphoreSlim throws, so after unload the semaphore is left
                // as is.
                if (!_isDisposed)
                {
                    _autoDetectSemaphore.Release();
                }
            }
        }

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (DataContext is null) return;

            var vm = (PartsPickerViewModel)DataContext;

            // Initialisation ends at the first transition to not busy; later IsBusy changes have
            // no effect here.
            if (e.PropertyName == "IsBusy" && _isInitializing && !vm.IsBusy)
            {
                _isInitializing = false;
            }

            if (e.PropertyName == "Finishes")
            {
                // Rebuilds finish columns only if the finish list's signature changed.
                UpdateFinishColumnsInGrid();
            }

            // Brings the view model's selected row into view whenever it is set to a non-null row.
            if (e.PropertyName == "SelectedItem" && vm.SelectedItem is not null)
            {
                ScrollIntoLastElement(vm.SelectedItem);
            }
        }

        /// <summary>
        /// Layout file for the current picker mode. JobPartsViewer and CatalogViewer have
        /// layout files of their own; the other modes share the picker layout.
        /// </summary>
        private string LayoutFileBasename()
        {
            // Without a view model the picker layout name is used.
            if (DataContext is not PartsPickerViewModel vm)
            {
                return LAYOUT_FILE_BASENAME;
            }

            return vm.Mode switch
            {
                PartsPickerMode.JobPartsViewer => "PartsPickerView.Job",
                PartsPickerMode.CatalogViewer => "PartsPickerView.Catalog",
                PartsPickerMode.CatalogPicker => LAYOUT_FILE_BASENAME,
                _ => LAYOUT_FILE_BASENAME
            };
        }

        private void GridView_Loaded(object? sender, RoutedEventArgs e)
        {
            _gridLoaded = true;
        }

        private bool _isDisposed;

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set first so pending dispatcher callbacks, thumbnail refreshes and obsolete
                // checks see it and stop.
                _isDisposed = true;
                _themeManager.ThemeChanged -= ThemeManager_ThemeChanged;
                _partsFilterDebouncer.Stop();

                var layoutService = new GridLayoutService(_fileService, _errorLogger);

                // Each save has its own try, so a failure in one still lets the others run and the
                // semaphore be disposed.
                try { layoutService.SaveLayoutFor(PickerViewGridView, LayoutFileBasename()); }
                catch (Exception ex) { _errorLogger.Catch(ex); }

                try { HeaderContextMenuInitializer.SaveGridColumnsVisibilities(PickerViewGridView, LayoutFileBasename()); }
                catch (Exception ex) { _errorLogger.Catch2(ex, true, null); }
                try { HeaderContextMenuInitializer.SaveGridColumnsOrder(PickerViewGridView, LayoutFileBasename()); }
                catch (Exception ex) { _errorLogger.Catch2(ex, true, null); }

                // Disposed last, after the flag that stops new checks from entering it.
                _autoDetectSemaphore?.Dispose();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private void ScrollIntoLastElement(PartsPickerDataRow? SelectedItem)
        {
            try
            {
                // The selected row's position among the grid's current items is used to make it
                // the current item.
                var si = PickerViewGridView.Items.IndexOf(SelectedItem);
                var success = PickerViewGridView.Items.MoveCurrentToPosition(si);
                var currentItem = PickerViewGridView.Items.CurrentItem;

                // The grid scrolls only when the move succeeded and produced a current item;
                // otherwise it stays where it is.
                if (success && currentItem != null)
                {
                    PickerViewGridView.ScrollIntoView(currentItem);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
            }
        }

        private void OnGridViewLoaded(object sender, RoutedEventArgs args)
        {
            try
            {
                _gridLoaded = true;

                // Connects the search box to this grid's filtering.
                SearchControl.CreateFilterDescriptor(PickerViewGridView);

                // ApplicationIdle defers header menu setup and column arrangement until the
                // dispatcher has finished higher-priority work.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        HeaderContextMenuInitializer.Initialize(PickerViewGridView, LayoutFileBasename());
                    }
                    catch (Exception ex)
                    {
                        _errorLogger.Catch2(ex, true, null);
                    }

                    // Runs even when header menu initialisation failed, since that failure is
                    // caught and logged above.
                    ApplyColumnLayout();
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
            }
        }

        private void OnFilterOperatorsLoading(object? sender, Telerik.Windows.Controls.FilterOperatorsLoadingEventArgs args)
        {
            // Thumbnail column: only "is equal to" remains available and becomes the default.
            if (args.Column?.UniqueName == ImageColumnUniqueName)
            {
                // The list is copied first so removals do not change the collection being
                // enumerated.
                var operators = args.AvailableOperators?.ToList();
                if (operators != null)
                {
                    foreach (var op in operators)
                    {
                        if (op != Telerik.Windows.Data.FilterOperator.IsEqualTo)
                        {
                            args.AvailableOperators?.Remove(op);
                        }
                    }
                }

                args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.IsEqualTo;
            }
            else
            {
                // Other columns default to "contains" when offered, else to "is equal to"; if
                // neither is available the default is left as it was.
                if (args.AvailableOperators?.Contains(Telerik.Windows.Data.FilterOperator.Contains) ?? false)
                {
                    args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.Contains;
                }
                else if (args.AvailableOperators?.Contains(Telerik.Windows.Data.FilterOperator.IsEqualTo) ?? false)
                {
                    args.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.IsEqualTo;
                }
            }
        }

        private const string ImageColumnUniqueName = "Thumbnail";

        // Prevent copying image column content to clipboard
        private void PickerViewGridView_CopyingCellClipboardContent(object? sender, Telerik.Windows.Controls.GridViewCellClipboardEventArgs e)
        {
            if (e.Cell.Column.UniqueName == ImageColumnUniqueName)
            {
                // Cancelling and clearing the value keeps the image out of the copied text.
                e.Cancel = true;
                e.Value = null;
            }
        }

        // Prevent pasting into image column
        private void PickerViewGridView_PastingCellClipboardContent(object? sender, Telerik.Windows.Controls.GridViewCellClipboardEventArgs e)
        {
            if (e.Cell.Column.UniqueName == ImageColumnUniqueName)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Clearing filters also hides obsolete parts again and resets the warning and search
        /// length tracking.
        /// </summary>
        public async void OnClearFilters()
        {
            var vm = DataContext as PartsPickerViewModel;
            if (vm is not null)
            {
                await vm.ResetObsoletePartsFiltering();
            }

            _hasShownObsoleteToast = false;
            _searchLengthWhenObsoleteEnabled = 0;
        }

        private void PartsContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadContextMenu menu)
            {
                var vm = this.DataContext as PartsPickerViewModel;
                if (vm != null)
                {
                    // Places the view model on the menu's Tag.
                    menu.Tag = vm;

                    // The report-obsolete item is shown only while the view model reports an
                    // obsolete part among the selection.
                    ReportObsoleteMenuItem.Visibility = vm.HasObsoleteSelected
                        ? System.Windows.Visibility.Visible
                        : System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void PickerViewGridView_SelectionChanged(object? sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            var vm = this.DataContext as PartsPickerViewModel;
            if (vm != null)
            {
                // A new collection is assigned on every selection change, holding only
                // PartsPickerDataRow items, so listeners on SelectedItems see the replacement.
                vm.SelectedItems = new ObservableCollection<PartsPickerDataRow>(PickerViewGridView.SelectedItems.OfType<PartsPickerDataRow>());
            }
        }

        private void PartsPickerView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Saves visibilities and order, each in its own try so one failure does not skip the
            // other.
            try { HeaderContextMenuInitializer.SaveGridColumnsVisibilities(PickerViewGridView, LayoutFileBasename()); }
            catch (Exception ex) { _errorLogger.Catch2(ex, true, null); }
            try { HeaderContextMenuInitializer.SaveGridColumnsOrder(PickerViewGridView, LayoutFileBasename()); }
            catch (Exception ex) { _errorLogger.Catch2(ex, true, null); }
        }

        private void MoreActionsButton_Click(object sender, RoutedEventArgs e)
        {
            this.MoreActionsPopup.IsOpen = !this.MoreActionsPopup.IsOpen;
        }

        /// <summary>
        /// Always place the new popup to the left of the holding button.
        /// </summary>
        private CustomPopupPlacement[] PlaceUpdatePartsMenu(Size popupSize, Size targetSize, Point offset)
        {
            // Aligns the popup's right edge with the button's right edge, just below it; example:
            // button 40 wide and 30 high, popup 200 wide, zero offset gives the point (-160, 30).
            var custom = new[] {
                    new CustomPopupPlacement(new Point(
                        (targetSize.Width - popupSize.Width) + offset.X,
                        targetSize.Height + offset.Y),
                        PopupPrimaryAxis.Horizontal)
                };

            return custom;
        }

        private void UpdateFinishColumnsInGrid()
        {
            if (DataContext is null) return;

            PartsPickerViewModel vm = (PartsPickerViewModel)DataContext;

            // No finish list means no finish columns, and a cleared signature forces a rebuild
            // when a list arrives.
            if (vm.Finishes is null)
            {
                RemoveFinishColumns();
                _finishColumnSignature = null;
                return;
            }

            var newSignature = FinishColumnSignature(vm.Finishes);

            // Identical signature after a first build: the existing columns already match, so
            // nothing is rebuilt.
            if (finishesLoaded && newSignature == _finishColumnSignature)
            {
                return;
            }

            RemoveFinishColumns();
            AddFinishColumns(vm.Finishes);

            finishesLoaded = true;
            _finishColumnSignature = newSignature;

            // Once arranged, ScheduleColumnLayout does nothing, so the fresh columns would
            // otherwise stay at the end; here they are moved straight before Stock Length.
            if (_arrangedWithFinishes)
            {
                PlaceFinishColumnsBeforeLength();
            }
        }

        private static string FinishColumnSignature(List<Finish> finishes)
        {
            // Any change to a finish's id, name, price source or multiplier changes the text;
            // example: "F1:Red::|F2:Blue:F1:1.5" for a plain finish and one derived from it at
            // 1.5.
            return string.Join("|", finishes.Select(finish => $"{finish.Id}:{finish.Name}:{finish.PriceSourceFinishId}:{finish.PriceMultiplier}"));
        }

        private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Same Finishes handling as in OnViewModelPropertyChanged.
            if (e.PropertyName == "Finishes")
            {
                UpdateFinishColumnsInGrid();
            }
        }

        private void RemoveFinishColumns()
        {
            // Stepping k back after RemoveAt re-checks the column that slid into position k, so
            // adjacent finish columns are all removed.
            for (int k = 0; k < PickerViewGridView.Columns.Count; k++)
            {
                if (PickerViewGridView.Columns[k].UniqueName.StartsWith(FinishColumnPrefix))
                {
                    PickerViewGridView.Columns.RemoveAt(k);
                    k--;
                }
            }
        }

        private void AddFinishColumns(List<Finish> finishes)
        {
            // Shared numeric cell style selector from this control's resources; the cast leaves
            // null if the resource is of another type.
            PartsPickerNumericalCellStyleSelector? cellStyleSelector = Resources["NumericalCellStyleSelector"] as PartsPickerNumericalCellStyleSelector;

            // z is the position in the finish list, not the column count, so skipped finishes
            // leave gaps in both Tag and binding index.
            for (int z = 0; z < finishes.Count; z++)
            {
                string finishName = finishes[z].Name;
                // Finishes with an empty name or named "NoFinish" get no column.
                if (string.IsNullOrEmpty(finishName) || finishName == "NoFinish") continue;

                try
                {
                    var finish = finishes[z];
                    // Binding by index requires each row's PartFinishes to follow the same order
                    // as the view model's Finishes; Tag keeps z so FinishTag can restore list
                    // order later.
                    Telerik.Windows.Controls.GridViewDataColumn column = new Telerik.Windows.Controls.GridViewDataColumn
                    {
                        Header = finishName,
                        Tag = z,
                        UniqueName = FinishColumnPrefix + finishName,
                        DataMemberBinding = new System.Windows.Data.Binding("PartFinishes[" + z.ToString() + "].Price"),
                        DataFormatString = "{0:C}",
                        Width = 70,
                        CellStyleSelector = cellStyleSelector,
                    };

                    // A finish whose price comes from another finish cannot be edited; its header
                    // tooltip describes the source and multiplier.
                    if (!String.IsNullOrEmpty(finish.PriceSourceFinishId))
                    {
                        column.IsReadOnly = true;
                        // Looks up the source finish by id in the same list; when it is not found,
                        // "another finish" is used as the name.
                        var sourceName = finishes.FirstOrDefault(candidate => candidate.Id == finish.PriceSourceFinishId)?.Name;
                        if (string.IsNullOrEmpty(sourceName))
                        {
                            sourceName = "another finish";
                        }

                        // A missing multiplier is described as 1.
                        decimal multiplier = finish.PriceMultiplier ?? decimal.One;
                        string derivedPriceDescription = Modules.Main.UI.Finishes.FinishPriceMultiplierText
                            .DescribeDerivedPrices(sourceName, multiplier);
                        column.HeaderCellStyle = DerivedFinishHeaderCellStyle(derivedPriceDescription);
                    }

                    PickerViewGridView.Columns.Add(column);
                }
                catch (Exception ex)
                {
                    // A failing finish shows a message and is skipped; the remaining finishes
                    // still get columns.
                    System.Windows.MessageBox.Show("Issue adding finish price column '" + finishName + "' to the grid: " + ex.Message, "Error Loading Finishes");
                }
            }

            // Arranges the new columns unless the grid is not loaded yet or has already been
            // arranged.
            ScheduleColumnLayout();
        }

        /// <summary>
        /// Header cell style for a finish column with derived prices: based on the shared
        /// header cell style, with the given tooltip added.
        /// </summary>
        private System.Windows.Style DerivedFinishHeaderCellStyle(string tooltip)
        {
            // Based on the shared header style when it can be found, so the tooltip is added
            // without losing the normal header look.
            var style = new System.Windows.Style(typeof(Telerik.Windows.Controls.GridView.GridViewHeaderCell));

            if (TryFindResource("WBPGridViewHeaderCellStyle") is System.Windows.Style headerCellStyle)
            {
                style.BasedOn = headerCellStyle;
            }

            style.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.ToolTipProperty, tooltip));

            return style;
        }

        /// <summary>
        /// Positions the columns once the grid is loaded, deferred through the dispatcher.
        /// </summary>
        private void ScheduleColumnLayout()
        {
            // Before the grid loads, OnGridViewLoaded does the first layout pass itself; after
            // arrangement, UpdateFinishColumnsInGrid moves finish columns directly.
            if (!_gridLoaded || _isDisposed || _arrangedWithFinishes)
            {
                return;
            }

            // ApplicationIdle lets the newly added columns settle before they are reordered.
            Dispatcher.BeginInvoke(new Action(ApplyColumnLayout),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Applies the saved column layout. A browse layout whose finish columns are not directly
        /// before Length takes the picker layout as its template instead.
        /// </summary>
        private void ApplyColumnLayout()
        {
            // Same guards as ScheduleColumnLayout, since the deferred call may run after unload or
            // after another pass arranged the grid.
            if (_isDisposed || !_gridLoaded || _arrangedWithFinishes) return;

            try
            {
                var basename = LayoutFileBasename();
                var saved = ReadLayout(basename);

                // Browse layouts (job or catalog viewer) whose saved order is missing, lacks Stock
                // Length, or has finish columns outside the block right before it are rebuilt from
                // the picker layout.
                if (IsBrowseLayout() && !FinishBlockIsContiguousBeforeLength(saved))
                {
                    var pickerLayout = ReadLayout(LAYOUT_FILE_BASENAME);
                    if (pickerLayout is not null)
                    {
                        ApplyPickerTemplate(pickerLayout);
                    }
                    else
                    {
                        PlaceFinishColumnsBeforeLength();
                    }

                    // The repaired browse layout is written back only once finish columns exist,
                    // so the next load passes the check and uses its own saved order.
                    if (finishesLoaded)
                    {
                        new GridLayoutService(_fileService, _errorLogger).SaveLayoutFor(PickerViewGridView, basename);
                        _arrangedWithFinishes = true;
                    }
                    return;
                }

                // Picker modes load the picker layout through the layout service, then re-read the
                // same file so column order can be applied below; the earlier read is kept if this
                // one returns null.
                if (!IsBrowseLayout())
                {
                    new GridLayoutService(_fileService, _errorLogger).LoadLayoutFor(PickerViewGridView, LAYOUT_FILE_BASENAME);
                    saved = ReadLayout(LAYOUT_FILE_BASENAME) ?? saved;
                }

                if (saved is not null)
                {
                    ApplySavedColumnOrder(saved);
                }
                else
                {
                    PlaceFinishColumnsBeforeLength();
                }

                // A pass made before finishes arrive leaves the flag false, so the pass that runs
                // after finish columns are added arranges them too.
                if (finishesLoaded)
                {
                    _arrangedWithFinishes = true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
        }

        private bool IsBrowseLayout()
        {
            var vm = DataContext as PartsPickerViewModel;
            // Only the job parts viewer and catalog viewer have layouts of their own.
            return vm is not null && (vm.Mode == PartsPickerMode.JobPartsViewer ||
                vm.Mode == PartsPickerMode.CatalogViewer);
        }

        private GridLayoutService.GridLayout? ReadLayout(string basename)
        {
            try
            {
                // Layouts live in a "Grid Layouts" folder under the application data folder, one
                // basename.json per layout.
                var path = Path.Combine(SystemUtilities.GetExpandedApplicationDataFolder(), "Grid Layouts", basename + ".json");
                // A layout that has never been saved yields null and callers fall back to default
                // placement.
                if (!File.Exists(path))
                {
                    return null;
                }

                // Invariant culture keeps numbers such as widths parsed the same on any machine;
                // parse errors are logged and give null.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<GridLayoutService.GridLayout>(_fileService.ReadAllText(path), new Newtonsoft.Json.JsonSerializerSettings { Culture = System.Globalization.CultureInfo.InvariantCulture });
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
                return null;
            }
        }

        private static bool FinishBlockIsContiguousBeforeLength(GridLayoutService.GridLayout? layout)
        {
            // No layout, no columns or no Stock Length entry all count as not contiguous, so
            // browse layouts are repaired.
            if (layout?.Columns is null || layout.Columns.Count == 0) return false;

            var orderedLayout = OrderedLayoutColumns(layout);

            // Positions here are positions in the DisplayIndex-sorted list of named entries, not
            // the stored DisplayIndex values.
            var lengthIndex = orderedLayout.FindIndex(column => column.Name == StockLengthColumnName);
            if (lengthIndex < 0) return false;

            var finishIndices = new List<int>();
            for (int i = 0; i < orderedLayout.Count; i++)
            {
                if (IsFinishName(orderedLayout[i].Name))
                {
                    finishIndices.Add(i);
                }
            }

            // A layout without finish columns is accepted as it is.
            if (finishIndices.Count == 0) return true;

            // Example: [Name, FINISH_Red, FINISH_Blue, Stock Length] gives length index 3 and two
            // finishes, so expected start 1 and indices 1 and 2 pass; [FINISH_Red, Name, Stock
            // Length] fails because index 0 is not 1.
            int expectedStart = lengthIndex - finishIndices.Count;
            if (expectedStart < 0) return false;

            for (int k = 0; k < finishIndices.Count; k++)
            {
                if (finishIndices[k] != expectedStart + k) return false;
            }

            return true;
        }

        private void ApplyPickerTemplate(GridLayoutService.GridLayout picker)
        {
            // Builds the order from the template: non-finish columns in template order, then live
            // columns the template lacks, with the finish block inserted before Stock Length.
            var liveColumns = PickerViewGridView.Columns.Cast<Telerik.Windows.Controls.GridViewColumn>().ToList();
            var byName = ColumnsByUniqueName(liveColumns);

            var pickerOrdered = OrderedLayoutColumns(picker);
            var pickerByName = new Dictionary<string, GridLayoutService.GridColumnLayout>(StringComparer.Ordinal);
            foreach (var pick in pickerOrdered)
            {
                // The first template entry for a name wins; later duplicates are ignored.
                if (!pickerByName.ContainsKey(pick.Name)) pickerByName.Add(pick.Name, pick);
            }

            var fixedColumns = new List<Telerik.Windows.Controls.GridViewColumn>();
            var fixedSet = new HashSet<Telerik.Windows.Controls.GridViewColumn>();
            foreach (var pick in pickerOrdered)
            {
                if (IsFinishName(pick.Name)) continue;
                // fixedSet.Add fails for a column already placed, so a live column is used once
                // even if matched twice.
                if (byName.TryGetValue(pick.Name, out var column) && fixedSet.Add(column))
                {
                    fixedColumns.Add(column);
                    ApplyWidthAndVisibility(column, pick);
                }
            }

            // Live non-finish columns the template does not mention keep their current relative
            // order and follow the template's columns.
            var orphanNonFinish = liveColumns
                .Where(column => !IsFinishColumn(column) && !fixedSet.Contains(column))
                .OrderBy(column => column.DisplayIndex)
                .ToList();

            var liveFinish = liveColumns.Where(IsFinishColumn).ToList();

            // Finish columns named in the template take its order, so user-arranged finishes keep
            // their sequence across layouts.
            var pickerFinish = liveFinish
                .Where(column => column.UniqueName is not null && pickerByName.ContainsKey(column.UniqueName!))
                .OrderBy(column => pickerByName[column.UniqueName!].DisplayIndex)
                .ToList();

            var pickerFinishSet = new HashSet<Telerik.Windows.Controls.GridViewColumn>(pickerFinish);

            // Finishes unknown to the template follow in finish list order; a column without an
            // int Tag sorts last.
            var unplacedFinish = liveFinish
                .Where(column => !pickerFinishSet.Contains(column))
                .OrderBy(FinishTag)
                .ToList();

            foreach (var column in pickerFinish)
            {
                if (column.UniqueName is not null && pickerByName.TryGetValue(column.UniqueName, out var pick))
                {
                    ApplyWidthAndVisibility(column, pick);
                }
            }

            var combined = pickerFinish.Concat(unplacedFinish).ToList();
            // Finishes placed in the template come first in the block, then the new ones.
            var ordered = InsertBeforeLength(fixedColumns.Concat(orphanNonFinish).ToList(), combined);
            SetDisplayIndexesLeftToRight(ordered);
            // Sort and grouping come from the picker template too, replacing whatever the grid
            // had.
            ApplySortAndGroup(picker);
        }

        private void ApplySavedColumnOrder(GridLayoutService.GridLayout saved)
        {
            var liveColumns = PickerViewGridView.Columns.Cast<Telerik.Windows.Controls.GridViewColumn>().ToList();
            var byName = ColumnsByUniqueName(liveColumns);

            var ordered = new List<Telerik.Windows.Controls.GridViewColumn>();
            var included = new HashSet<Telerik.Windows.Controls.GridViewColumn>();

            // Saved entries without a matching live column are dropped; matched columns take the
            // saved width and visibility.
            foreach (var entry in OrderedLayoutColumns(saved))
            {
                if (byName.TryGetValue(entry.Name, out var column) && included.Add(column))
                {
                    ordered.Add(column);
                    ApplyWidthAndVisibility(column, entry);
                }
            }

            // Finish columns added since the layout was saved are inserted in finish list order
            // before Stock Length, so they join the saved finish block.
            var missingFinish = liveColumns
                .Where(column => IsFinishColumn(column) && !included.Contains(column))
                .OrderBy(FinishTag)
                .ToList();

            // Other unsaved columns go to the end in their current display order.
            var missingOther = liveColumns
                .Where(column => !IsFinishColumn(column) && !included.Contains(column))
                .OrderBy(column => column.DisplayIndex)
                .ToList();

            InsertRangeBeforeLength(ordered, missingFinish);
            ordered.AddRange(missingOther);
            SetDisplayIndexesLeftToRight(ordered);
            ApplySortAndGroup(saved);
        }

        private void PlaceFinishColumnsBeforeLength()
        {
            // Keeps the current order of non-finish columns and moves all finish columns, in
            // finish list order, in front of Stock Length.
            var columns = PickerViewGridView.Columns.Cast<Telerik.Windows.Controls.GridViewColumn>().OrderBy(column => column.DisplayIndex).ToList();
            var finish = columns.Where(IsFinishColumn).OrderBy(FinishTag).ToList();
            var others = columns.Where(column => !IsFinishColumn(column)).ToList();

            SetDisplayIndexesLeftToRight(InsertBeforeLength(others, finish));
        }

        private static List<Telerik.Windows.Controls.GridViewColumn> InsertBeforeLength(
            List<Telerik.Windows.Controls.GridViewColumn> fixedColumns,
            List<Telerik.Windows.Controls.GridViewColumn> finishBlock)
        {
            // Builds a new list; example: fixed [A, Stock Length, B] with block [F1, F2] gives [A,
            // F1, F2, Stock Length, B], and without Stock Length gives [A, B, F1, F2].
            var result = new List<Telerik.Windows.Controls.GridViewColumn>();
            bool inserted = false;

            foreach (var column in fixedColumns)
            {
                // Only the first Stock Length column gets the block in front of it.
                if (!inserted && column.UniqueName == StockLengthColumnName)
                {
                    result.AddRange(finishBlock);
                    inserted = true;
                }

                result.Add(column);
            }

            if (!inserted)
            {
                result.AddRange(finishBlock);
            }

            return result;
        }

        private static void InsertRangeBeforeLength(
            List<Telerik.Windows.Controls.GridViewColumn> ordered,
            List<Telerik.Windows.Controls.GridViewColumn> finishBlock)
        {
            // Changes the given list in place; an empty block leaves it untouched.
            if (finishBlock.Count == 0) return;

            var lengthIndex = ordered.FindIndex(column => column.UniqueName == StockLengthColumnName);
            if (lengthIndex < 0)
            {
                ordered.AddRange(finishBlock);
                return;
            }

            ordered.InsertRange(lengthIndex, finishBlock);
        }

        private void SetDisplayIndexesLeftToRight(List<Telerik.Windows.Controls.GridViewColumn> ordered)
        {
            // Grid columns missing from the list, such as ones without a unique name, are appended
            // so every column gets a distinct index; this also extends the caller's list.
            var inOrdered = new HashSet<Telerik.Windows.Controls.GridViewColumn>(ordered);
            foreach (var column in PickerViewGridView.Columns)
            {
                if (!inOrdered.Contains(column)) ordered.Add(column);
            }

            for (int index = 0; index < ordered.Count; index++)
            {
                // Indexes run 0 to n-1 in list order and are written only where they differ,
                // leaving unchanged columns alone.
                if (ordered[index].DisplayIndex != index) ordered[index].DisplayIndex = index;
            }
        }

        private void ApplySortAndGroup(GridLayoutService.GridLayout layout)
        {
            var grid = PickerViewGridView;

            // Grouping is always cleared, so a layout without GroupBy ends up ungrouped.
            grid.GroupDescriptors.Clear();

            if (layout.GroupBy is not null)
            {
                foreach (var groupBy in layout.GroupBy)
                {
                    if (string.IsNullOrEmpty(groupBy.Member)) continue;

                    var groupDescriptor = new Telerik.Windows.Controls.ColumnGroupDescriptor
                    {
                        Column = grid.Columns[groupBy.Member],
                    };

                    // Group entries whose member does not resolve to a grid column are skipped.
                    if (groupDescriptor.Column is null) continue;

                    groupDescriptor.SortDirection = groupBy.SortDirection;
                    grid.GroupDescriptors.Add(groupDescriptor);
                }
            }

            // Clearing and re-adding sorts happens with notifications suspended; the finally
            // resumes them even on the early return when SortBy is null, which leaves the grid
            // unsorted.
            grid.SortDescriptors.SuspendNotifications();
            try
            {
                grid.SortDescriptors.Clear();

                if (layout.SortBy is null) return;

                var appliedSortMembers = new HashSet<string>(StringComparer.Ordinal);

                foreach (var sort in layout.SortBy)
                {
                    // Null entries and repeated members are skipped, so the first sort listed for
                    // a column wins.
                    if (sort?.Member is null || !appliedSortMembers.Add(sort.Member)) continue;

                    var sortColumn = grid.Columns.Cast<Telerik.Windows.Controls.GridViewColumn>()
                        .FirstOrDefault(candidate => candidate.UniqueName == sort.Member);

                    if (sortColumn is null) continue;

                    grid.SortDescriptors.Add(new Telerik.Windows.Controls.ColumnSortDescriptor
                    {
                        Column = sortColumn,
                        SortDirection = sort.SortDirection,
                    });
                }
            }
            finally
            {
                grid.SortDescriptors.ResumeNotifications();
            }
        }

        private static void ApplyWidthAndVisibility(Telerik.Windows.Controls.GridViewColumn column, GridLayoutService.GridColumnLayout saved)
        {
            // Visibility is always taken from the layout; width only when it lies in (1, 1500], so
            // for example 0 or 4000 keeps the column's current width.
            column.IsVisible = saved.IsVisible;
            if (saved.Width > 1 && saved.Width <= 1500)
            {
                column.Width = saved.Width;
            }
        }

        private static List<GridLayoutService.GridColumnLayout> OrderedLayoutColumns(GridLayoutService.GridLayout layout)
        {
            if (layout.Columns is null) return new List<GridLayoutService.GridColumnLayout>();

            // Unnamed entries are dropped; OrderBy is stable, so entries with equal DisplayIndex
            // keep their file order.
            return layout.Columns.Where(column => !string.IsNullOrEmpty(column.Name)).OrderBy(column => column.DisplayIndex).ToList();
        }

        private static Dictionary<string, Telerik.Windows.Controls.GridViewColumn> ColumnsByUniqueName(
            IEnumerable<Telerik.Windows.Controls.GridViewColumn> columns)
        {
            var map = new Dictionary<string, Telerik.Windows.Controls.GridViewColumn>(StringComparer.Ordinal);

            foreach (var column in columns)
            {
                // Columns without a unique name are left out, and for duplicate names the first
                // column wins; lookups are ordinal and case-sensitive.
                if (string.IsNullOrEmpty(column.UniqueName) || map.ContainsKey(column.UniqueName)) continue;
                map.Add(column.UniqueName, column);
            }

            return map;
        }

        private static bool IsFinishColumn(Telerik.Windows.Controls.GridViewColumn column) => IsFinishName(column.UniqueName);

        private static bool IsFinishName(string? name) => name is not null && name.StartsWith(FinishColumnPrefix, StringComparison.Ordinal);

        private static int FinishTag(Telerik.Windows.Controls.GridViewColumn column) =>
            column.Tag is int tag ? tag : int.MaxValue;

        // Multiplier change

        private void ChangeMultipliersButton_Click(object sender, RoutedEventArgs e)
        {
            // Applies to every row currently shown by the grid, not just the selection; nothing
            // happens when no rows are shown.
            if (DataContext is null) return;

            PartsPickerViewModel vm = (PartsPickerViewModel)DataContext;
            // The query is lazy: it is evaluated by Any and again by the command.
            var items = PickerViewGridView.Items.OfType<PartsPickerDataRow>();

            if (!items.Any()) return;

            if (vm.ChangeMulitpliersCommand.CanExecute(items))
            {
                vm.ChangeMulitpliersCommand.Execute(items);
            }
        }

        private void PickerViewGridView_RowEditEnded(object? sender, Telerik.Windows.Controls.GridViewRowEditEndedEventArgs args)
        {
            if (DataContext is null) return;

            // Cancelled edits are neither copied back nor saved.
            if (args.EditAction == Telerik.Windows.Controls.GridView.GridViewEditAction.Cancel)
            {
                return;
            }

            PartsPickerDataRow item = (PartsPickerDataRow)args.NewData;
            PartsPickerViewModel vm = (PartsPickerViewModel)DataContext;

            // In read-only mode an ended edit is not saved.
            if (vm.IsReadOnly)
            {
                return;
            }

            // Copies edited finish prices back into the model and syncs the part type name before
            // saving.
            item.FinishesPriceToModel();
            item.Model.Type = item.PartTypeName;

            vm.SaveCommand.Execute(item);
        }

        private void PickerViewGridView_RowValidating(object? sender, Telerik.Windows.Controls.GridViewRowValidatingEventArgs e)
        {
            if (DataContext is null) return;

            // The row being validated comes from the row in the event args
            var row = (e.Row as FrameworkElement)?.DataContext as PartsPickerDataRow;
            // Rows not backed by a PartsPickerDataRow leave the grid's validity unchanged.
            if (row is null) return;

            e.IsValid = row.Validate();
        }

        private void SyncCalvobexCatalogToMyCatalog_Click(object sender, RoutedEventArgs e)
        {
            // The check below uses the shown rows only as a guard; the command itself receives no
            // items.
            PartsPickerViewModel vm = (PartsPickerViewModel)DataContext;
            var items = PickerViewGridView.Items.OfType<PartsPickerDataRow>();

            if (!items.Any()) return;

            if (vm.SyncCalvobexCatalogPartsToUserCatalogCommand.CanExecute())
            {
                vm.SyncCalvobexCatalogPartsToUserCatalogCommand.Execute();
            }
        }

        private void MoreActionsPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            this.MoreActionsPopup.IsOpen = false;
        }

        private void PickerViewGridView_RowLoaded(object? sender, Telerik.Windows.Controls.GridView.RowLoadedEventArgs e)
        {
            var row = (e.Row as FrameworkElement)?.DataContext as PartsPickerDataRow;

            // Rows without a thumbnail reference keep no request.
            if (row == null || row.Thumbnail == null)
            {
                return;
            }

            // Fire-and-forget: LoadRowThumbnailAsync catches its own failures.
            _ = LoadRowThumbnailAsync(row);
        }

        private void PickerViewGridView_RowUnloaded(object? sender, Telerik.Windows.Controls.GridView.RowUnloadedEventArgs e)
        {
            // Cancel the pending thumbnail request for this grid row
            var row = (e.Row as FrameworkElement)?.DataContext as PartsPickerDataRow;

            // Cancelling by row lets a recycled container stop a request meant for its previous
            // part.
            if (row != null)
            {
                _thumbnailCoordinator.CancelPending(row);
            }
        }

        private async Task LoadRowThumbnailAsync(PartsPickerDataRow row)
        {
            // The thumbnail reference is captured so the result can be matched against the row
            // after the await.
            var wrn = row.Thumbnail;

            if (wrn == null)
            {
                return;
            }

            // Cleared in finally whether the request succeeds, is cancelled or fails.
            row.IsLoadingThumbnail = true;

            try
            {
                // ConfigureAwait(true) resumes on the captured context, where the row's bound
                // properties are set.
                var bytes = await _thumbnailCoordinator.RequestAsync(
                    wrn, row).ConfigureAwait(true);

                // The row may have been recycled for another part meanwhile
                if (bytes == null || row.Thumbnail?.ToString() != wrn.ToString())
                {
                    return;
                }

                // Decodes the bytes for the current theme.
                row.ThumbnailImage = CreateThumbnailImage(bytes);
            }
            catch (OperationCanceledException)
            {
                // Request cancelled
            }
            catch (Exception)
            {
                // Leaves the placeholder
            }
            finally
            {
                row.IsLoadingThumbnail = false;
            }
        }

        private void ThemeManager_ThemeChanged(object? sender, ThemeChangedEventArgs e)
        {
            // Only a change of effective theme refreshes thumbnails.
            if (_isDisposed || e.OldEffectiveTheme == e.EffectiveTheme)
            {
                return;
            }

            // Deferred through the dispatcher.
            Dispatcher.BeginInvoke(new System.Action(RefreshThumbnailsForThemeChange));
        }

        /// <summary>
        /// Rebuilds the grid's thumbnails for the new theme.
        /// </summary>
        private void RefreshThumbnailsForThemeChange()
        {
            // The view model's full item list is needed to clear images beyond the rows currently
            // in the grid.
            if (_isDisposed || DataContext is not PartsPickerViewModel vm)
            {
                return;
            }

            // Clears every row's thumbnail image, also rows not currently shown.
            foreach (PartsPickerDataRow row in vm.Items)
            {
                // Cleared images make filtered-out rows fetch again for the new theme when they
                // are next loaded.
                if (row.Thumbnail is not null)
                {
                    row.ThumbnailImage = null;
                }
            }

            // Only the rows in the grid's items are fetched again.
            foreach (PartsPickerDataRow row in PickerViewGridView.Items.OfType<PartsPickerDataRow>())
            {
                // One request per shown row with a thumbnail reference.
                if (row.Thumbnail != null)
                {
                    _ = LoadRowThumbnailAsync(row);
                }
            }
        }

        private System.Windows.Media.Imaging.BitmapImage CreateThumbnailImage(byte[] bytes)
        {
            // Decoded at a width of 48 pixels.
            var image = ThumbnailBitmapHelper.FromBytes(bytes, 48);

            // Undecodable bytes give a null image, so the row keeps no thumbnail image.
            if (image is null)
            {
                return null!;
            }

            // The dark theme gets an inverted thumbnail.
            if (_themeManager.EffectiveTheme == EffectiveTheme.Dark)
            {
                // Light and other themes get the non-inverted transparent thumbnail.
                return image.ToInvertedTransparentThumbnail();
            }

            return image.ToTransparentThumbnail();
        }
    }
}
