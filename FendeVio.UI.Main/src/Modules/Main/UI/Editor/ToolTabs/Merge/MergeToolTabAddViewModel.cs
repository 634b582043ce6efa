/*
 * Drives the tool tab for adding a merge: the user clicks lites in the drawing, and the selection
 * is checked and turned into a MergeCommand on the active elevation. OnNavigatedTo installs a
 * fresh MergeSelectionDrawingBehavior, and its SelectedLitesChanged events feed SelectedLites and
 * re-query the save command through CanSaveMerge. SaveMergeExecute works out the panel and
 * horizontal span of the selection. CreateAndAddMerge then replaces the merges it covers and the
 * glass beneath it in the elevation commands. SaveMerge reprocesses the elevation, patches the job
 * and sends the region back to MergeToolTabView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using devDept.Eyeshot.Control;
using FluentValidation;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.UI.Common.Extensions;
using devDept.Geometry;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Merge
{
    public class MergeToolTabAddViewModel : ActiveToolViewModel, INavigationAware, IRegionManagerAware, IWindowManagerAware, IToasterAware
    {
        private readonly IAppService _appService;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly FendeVio.Core.IErrorListService _errorListService;
        private readonly ILogger<MergeToolTabAddViewModel> _logger;

        /// <summary>
        /// Created afresh in each OnNavigatedTo and set back to null in Deactivate; CanSaveMerge
        /// returns false while it is null.
        /// </summary>
        private MergeSelectionDrawingBehavior mergeSelectionDrawingBehavior;

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        public ObservableCollection<MergeDataRow> Merges { get; set; } = new ObservableCollection<MergeDataRow>();
        /// <summary>
        /// Verticals of the active drawing, replaced as a whole by GetVerticalsInformation on each
        /// DrawingFinishedEvent and on each CanSaveMerge check.
        /// </summary>
        public List<MetaVertical> Verticals { get; set; }

        private Vendor _vendor;
        public Vendor Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        private bool _isSelectionMode;
        public bool IsSelectionMode
        {
            get { return _isSelectionMode; }
            set { SetProperty(ref _isSelectionMode, value); }
        }

        private bool _isEnabledAddCommand = true;
        public bool IsEnabledAddCommand
        {
            get { return _isEnabledAddCommand; }
            set { SetProperty(ref _isEnabledAddCommand, value); }
        }

        private bool _isMergesListEmpty;
        public bool IsMergesListEmpty
        {
            get { return _isMergesListEmpty; }
            set { SetProperty(ref _isMergesListEmpty, value); }
        }

        private bool _isAddingNewMerge;
        public bool IsAddingNewMerge
        {
            get { return _isAddingNewMerge; }
            set { SetProperty(ref _isAddingNewMerge, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }

        private ObservableCollection<MetaLite> _selectedLites = new ObservableCollection<MetaLite>();
        public ObservableCollection<MetaLite> SelectedLites
        {
            get { return _selectedLites; }
            set { SetProperty(ref _selectedLites, value); }
        }

        /// <summary>
        /// Last merge row built by SaveMergeExecute; the save command observes this property, so
        /// setting it re-queries CanSaveMerge.
        /// </summary>
        private MergeDataRow _newMerge;
        public MergeDataRow NewMerge
        {
            get { return _newMerge; }
            set { SetProperty(ref _newMerge, value); }
        }

        private bool _hasErrors;
        public bool HasErrors
        {
            get { return _hasErrors; }
            set { SetProperty(ref _hasErrors, value); }
        }

        public MergeToolTabAddViewModel(
            IAppService appService,
            IDrawingBehaviorsService drawingBehaviorsService,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            FendeVio.Core.IErrorListService errorListService,
            ILogger<MergeToolTabAddViewModel> logger,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _appService = appService;
            _drawingBehaviorsService = drawingBehaviorsService;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _errorListService = errorListService;
            _logger = logger;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A new behavior on each navigation means no lite selection carries over from an
            // earlier visit; RemoveAll first leaves merge selection as the only drawing behavior.
            this.mergeSelectionDrawingBehavior = new MergeSelectionDrawingBehavior();
            this.mergeSelectionDrawingBehavior.SelectedLitesChanged += MergeSelectionDrawingBehavior_SelectedLitesChanged;
            _drawingBehaviorsService.RemoveAll();
            _drawingBehaviorsService.AddBehavior(mergeSelectionDrawingBehavior);
        }

        public override void Activate()
        {
            base.Activate();

            HintMessage = "Left click to select/deselect lites which you want to merge.";

            // Keeps Verticals current whenever the drawing finishes; Deactivate unsubscribes the
            // same handler.
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(GetVerticalsInformation);
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Deactivate expects OnNavigatedTo to have created the behavior; without it the check
            // below throws.
            _drawingBehaviorsService.RemoveBehavior(mergeSelectionDrawingBehavior);

            if (mergeSelectionDrawingBehavior == null) { throw new NullReferenceException("mergeSelectionDrawingBehavior"); }
            mergeSelectionDrawingBehavior.SelectedLitesChanged -= MergeSelectionDrawingBehavior_SelectedLitesChanged;

            mergeSelectionDrawingBehavior = null;

            this.HintMessage = null;

            _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(GetVerticalsInformation);
        }

        private void MergeSelectionDrawingBehavior_SelectedLitesChanged(object sender, LiteSelectionChangedEventArgs e)
        {
            // A new collection replaces the old one instead of being edited in place, so bindings
            // see a property change.
            this.SelectedLites = new ObservableCollection<MetaLite>(e.SelectedLites);
            // The save command does not observe the selection, so it has to be re-queried by hand
            // here.
            this.SaveMergeCommand.RaiseCanExecuteChanged();
        }

        private void GetVerticalsInformation(DrawingFinishedEventArgs args)
        {
            // Keeps only entities whose EntityData is a MetaVertical and stores those data
            // objects; an empty drawing gives an empty list.
            var verticalEntities = args.Entities.Where(x => x.EntityData is MetaVertical);
            this.Verticals = verticalEntities.Select(verticalEntity => (MetaVertical)verticalEntity.EntityData).ToList();
        }

        protected override async void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);

            // The merge list is reloaded only once an elevation with a model is active.
            if (_appService.ActiveElevation == null || _appService.ActiveElevation.Model == null) { return; }
            await this.LoadItems(_appService.ActiveElevation);
        }

        public override async void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);

            // Switching to any non-null elevation abandons the merge being built by navigating
            // back to the list view.
            if (this.ActiveElevation != null)
            {
                this.ExecuteCancelMergeCommand();
            }
        }

        private async Task LoadItems(ElevationWrapper elevation)
        {
            // A null elevation empties the list and forgets the vendor.
            if (elevation == null) { this.Merges.Clear(); this.Vendor = null; return; }

            // Two passes make Merges mirror the model's MergeCommands: commands not yet listed are
            // wrapped (matched by Equals on the model), then rows whose model is gone are dropped.
            foreach (var modelMerge in elevation.Model.Commands.OfType<MergeCommand>())
            {
                if (!Merges.Any(x => x.Model.Equals(modelMerge)))
                {
                    Merges.Add(new MergeDataRow(modelMerge));
                }
            }

            // Rows are collected first because removing from Merges while the foreach enumerates
            // it would throw.
            var toBeRemovedMerges = new List<MergeDataRow>();
            foreach (var merge in Merges)
            {
                if (!elevation.Model.Commands.OfType<MergeCommand>().Contains(merge.Model))
                {
                    toBeRemovedMerges.Add(merge);
                }
            }
            foreach (var toBeRemovedMerge in toBeRemovedMerges)
            {
                Merges.Remove(toBeRemovedMerge);
            }

            // Sync Wrapper Collection with Model Commands
            var existingMerges = new List<MergeDataRow>();
            existingMerges.AddRange(Merges);
            Merges.Clear();
            Merges.AddRange(existingMerges);

            IsMergesListEmpty = Merges.Count == 0;

            // Job is required. Its Vendor is fetched from the API only when it is not already on
            // the Job, and the fetched value is stored back so later loads skip the request.
            if (_appService.Job == null) { throw new NullReferenceException("Job"); }
            if (_appService.Job.Vendor == null)
            {
                // Vendor Id is mandatory in Job.
                this.Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                _appService.Job.Vendor = Vendor;
            }
            else
            {
                this.Vendor = _appService.Job.Vendor;
            }
        }

        private DelegateCommand _cancelMergeCommand;
        public DelegateCommand CancelMergeCommand => _cancelMergeCommand ?? (_cancelMergeCommand = new DelegateCommand(ExecuteCancelMergeCommand));

        private void ExecuteCancelMergeCommand()
        {
            // RegionManager must already have been injected through IRegionManagerAware;
            // cancelling touches no elevation command.
            if (this.RegionManager == null) { throw new InvalidOperationException("RegionManager not set"); }
            this.RegionManager.RequestNavigate("MergeToolTabRegion", "MergeToolTabView");
        }

        private DelegateCommand _saveMergeCommand;
        /// <summary>
        /// CanSaveMerge is re-queried when HasErrors or NewMerge change, and by hand from the
        /// selection handler.
        /// </summary>
        public DelegateCommand SaveMergeCommand => _saveMergeCommand ?? (_saveMergeCommand = new DelegateCommand(SaveMergeExecute, CanSaveMerge).ObservesProperty(() => HasErrors).ObservesProperty(() => NewMerge));

        public async void SaveMergeExecute()
        {
            // Any exception below, including the null checks, ends as an error toast instead of
            // leaving this async void method.
            try
            {
                BusyMessage = "Saving...";

                if (this._appService.JobDataCache == null) { throw new NullReferenceException("JobDataCache"); }
                if (this._appService.ActiveElevation == null) { throw new NullReferenceException("ActiveElevation"); }
                if (ElevationMetadata == null) { throw new NullReferenceException("ElevationMetadata"); }

                // The merge spans from the lowest to the highest panel number across all selected
                // lites; for lites on panels {2} and {3, 4}, fromPanel is 2 and toPanel is 4.
                int fromPanel = Int32.MaxValue;
                foreach (var lite in this.SelectedLites)
                {
                    fromPanel = Math.Min(fromPanel, lite.PanelNumbers.Min());
                }

                int toPanel = Int32.MinValue;
                foreach (var lite in this.SelectedLites)
                {
                    toPanel = Math.Max(toPanel, lite.PanelNumbers.Max());
                }

                // Row bounds come from the lite with the smallest X, whose bottom and top
                // horizontals are looked up by approximate Y in fromPanel's horizontals; a missing
                // horizontal is compared as Y 0.
                var lastMetaLite = this.SelectedLites.OrderBy(s => s.X).First();
                var bottomMetaHorizontal = lastMetaLite.BottomHorizontal;
                var topMetaHorizontal = lastMetaLite.TopHorizontal;

                // Panel numbers are 1-based here, so panel 2 reads Panels[1].
                var fromMetaPanel = this.ElevationMetadata.Panels[fromPanel - 1];
                var bottomMergeMetaHorizontal = fromMetaPanel.Horizontals.FirstOrDefault(h => h.Y.AreApproximatelySame(bottomMetaHorizontal?.Y ?? 0));
                int fromMergeHorizontal = fromMetaPanel.Horizontals.IndexOf(bottomMergeMetaHorizontal);

                var topMergeMetaHorizontal = fromMetaPanel.Horizontals.FirstOrDefault(h => h.Y.AreApproximatelySame(topMetaHorizontal?.Y ?? 0));
                int toMergeHorizontal = fromMetaPanel.Horizontals.IndexOf(topMergeMetaHorizontal);

                // IndexOf gives -1 when no horizontal matched, and the merge is then abandoned
                // with a toast.
                if (fromMergeHorizontal == -1 || toMergeHorizontal == -1)
                {
                    QuickToaster?.ShowError("Merge failed. Please try again.");
                    return;
                }

                // It means that the top of the sash is the ceiling height (to handle merge with transom)
                if (toMergeHorizontal == fromMetaPanel.Horizontals.Count - 1)
                {
                    toMergeHorizontal = -1;
                }

                // The elevation commands change here, before the save runs; IsDirty is set only
                // after SaveMerge completes.
                this.NewMerge = this.CreateAndAddMerge(fromPanel, toPanel, fromMergeHorizontal, toMergeHorizontal);

                await this.SaveMerge(NewMerge);
                _appService.ActiveElevation.Model.IsDirty = true;
            }
            catch (Exception exception)
            {
                QuickToaster?.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Drops GlassCommands whose ColumnIndex is within startPanel..endPanel inclusive and whose
        /// RowIndex equals the column argument. With FromPanel + 1, ToPanel and FromHorizontal + 1
        /// from CreateAndAddMerge, a merge of panels 2 to 4 from horizontal 0 removes glass in
        /// columns 3 and 4 of row 1.
        /// </summary>
        public void RemoveGlassOverlappingWithMerge(int startPanel, int endPanel, int column)
        {
            var activeElevation = _appService.ActiveElevation;
            // With no active elevation, nothing is removed.
            if (activeElevation == null) { return; }

            List<GlassCommand> toBeRemovedGlassCommands = new List<GlassCommand>();
            toBeRemovedGlassCommands.AddRange(activeElevation.ElevationCommands.OfType<GlassCommand>().Where(x => x.ColumnIndex >= startPanel && x.ColumnIndex <= endPanel && column == x.RowIndex));

            // Matches were copied to a list first, so the query has finished reading
            // ElevationCommands before the removals start.
            foreach (var toBeRemovedGlassCommand in toBeRemovedGlassCommands)
            {
                activeElevation.ElevationCommands.Remove(toBeRemovedGlassCommand);
            }
        }

        /// <summary>
        /// The selection is mergeable when it has at least two lites on consecutive panels, their
        /// daylight-opening tops match or continue one non-flat slope, and all share the same Y to
        /// 5 decimals; any exception is logged and counts as not mergeable.
        /// </summary>
        public bool CanSaveMerge()
        {
            try
            {
                if (this.SelectedLites.Count < 2) { return false; }

                // Sorting by first panel number makes neighbours in the list neighbours in the
                // elevation.
                var selectedMetaLites = new List<MetaLite>(this.SelectedLites.OrderBy(x => x.PanelNumbers.First()));

                if (this.mergeSelectionDrawingBehavior == null || mergeSelectionDrawingBehavior.ActiveDrawing == null)
                    return false;
                // Each check also refreshes Verticals from the current drawing.
                var verticalEntities = mergeSelectionDrawingBehavior.ActiveDrawing.Entities.Where(v => v.EntityData is MetaVertical);
                this.GetVerticalsInformation(new DrawingFinishedEventArgs(verticalEntities.ToList()));

                for (int i = 1; i < this.SelectedLites.Count; i++)
                {
                    var lt1 = selectedMetaLites[i - 1];
                    var lt2 = selectedMetaLites[i];
                    int lastItemIndex = lt1.PanelNumbers.Count - 1;

                    // Adjacent lites must touch, with the next lite's first panel exactly one past
                    // the previous lite's last panel: [1, 2] then [3] passes, [1, 2] then [4]
                    // fails.
                    if (lt2.PanelNumbers[0] - lt1.PanelNumbers[lastItemIndex] != 1) { return false; };

                    // If it is the same value we just continue to the next [i] lite, if not we compare the top slopes of both lites.
                    var groundZ1 = lt1.DaylightOpeningRegionWithoutStops.GetMaxY();
                    var groundZ2 = lt2.DaylightOpeningRegionWithoutStops.GetMaxY();
                    if (!groundZ1.AreApproximatelySame(groundZ2))
                    {
                        // When the tops differ and either lite is not arched, the left lite's last
                        // top segment and the right lite's first top segment must have equal,
                        // non-zero angles, so two flat tops at different heights are rejected; two
                        // arched lites skip this.
                        if (!lt1.IsArchedGlass || !lt2.IsArchedGlass)
                        {
                            var rightPoints1 = lt1.DaylightOpeningRegionWithoutStops.GetTopBottomPoints().Item1;
                            var leftPoints2 = lt2.DaylightOpeningRegionWithoutStops.GetTopBottomPoints().Item1;

                            var vector1 = new Vector3D(rightPoints1[rightPoints1.Count - 2], rightPoints1.Last()).Angle;
                            var vector2 = new Vector3D(leftPoints2.First(), leftPoints2[1]).Angle;

                            if (!vector1.AreApproximatelySame(vector2) || vector1.AreApproximatelySame(0)) { return false; };
                        }
                    }
                }

                // Y values are rounded before comparing, and one lite whose rounded Y differs from
                // the first lite's blocks the merge.
                const int decimals = 5;
                double refY = Math.Round(selectedMetaLites[0].Y, decimals);

                var firstMismatchedLite = selectedMetaLites.FirstOrDefault(l => Math.Round(l.Y, decimals) != refY);
                if (firstMismatchedLite != null) { return false; }

                return true;
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception);
                return false;
            }
        }

        /// <summary>
        /// Runs the follow-up work through the base ExecuteAsyncAction, then returns to the list
        /// view and clears IsBusy, which CreateAndAddMerge set.
        /// </summary>
        public async Task SaveMerge(MergeDataRow newMerge)
        {
            if (this.RegionManager == null) { throw new InvalidOperationException("RegionManager not set"); }

            await base.ExecuteAsyncAction(async () => {
                // The range starts at the lower panel and holds |ToPanel - FromPanel| - 1 items;
                // for FromPanel 2 and ToPanel 4 that is Range(2, 1), which is [2].
                var panelIndices = Enumerable.Range(
                    Math.Min(newMerge.FromPanel, newMerge.ToPanel),
                    Math.Abs(newMerge.ToPanel - newMerge.FromPanel) - 1)
                    .Distinct()
                    .ToList();

                SpliceCascades.RemoveGeneratedVerticalSpliceCommands(ActiveElevation, panelIndices);

                if (this._appService.ActiveElevation == null) { throw new NullReferenceException("ActiveElevation"); }
                // The elevation is processed before the job patch is sent.
                await _appService.ProcessElevation(_appService.ActiveElevation.Model);
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                IsMergesListEmpty = Merges.Count == 0;
            });

            this.RegionManager.RequestNavigate("MergeToolTabRegion", "MergeToolTabView");

            IsBusy = false;
        }

        /// <summary>
        /// Builds the MergeCommand, replaces the existing merges it covers, clears glass under it
        /// and refreshes the elevation model, then wraps the command in a row.
        /// </summary>
        private MergeDataRow CreateAndAddMerge(int fromPanel, int toPanel, int fromHorizontal, int toHorizontal)
        {
            var newMergeModel = new MergeCommand
            {
                FromPanel = fromPanel,
                ToPanel = toPanel,
                FromHorizontal = fromHorizontal,
                ToHorizontal = toHorizontal,
            };

            if (this._appService.ActiveElevation == null) { throw new NullReferenceException("ActiveElevation"); }
            var originalMergeCommands = new List<ElevationCommand>();
            foreach (var command in this._appService.ActiveElevation.ElevationCommands)
            {
                if (command is MergeCommand)
                {
                    var merge = command as MergeCommand;
                    if (merge != null)
                    {
                        // An existing merge is replaced when it shares FromHorizontal or
                        // ToHorizontal with the new one and its panels lie within
                        // fromPanel..toPanel; a 2-to-3 merge on the same from-row is absorbed by a
                        // new 2-to-4 merge.
                        if (merge.FromHorizontal == fromHorizontal || merge.ToHorizontal == toHorizontal)
                        {
                            if (merge.FromPanel >= fromPanel && merge.ToPanel <= toPanel)
                            {
                                originalMergeCommands.Add(command);
                            }
                        }
                    }
                }
            }

            // Removal waits until the scan over ElevationCommands has finished.
            foreach (var command in originalMergeCommands)
            {
                this._appService.ActiveElevation.ElevationCommands.Remove(command);
            }

            this._appService.ActiveElevation.ElevationCommands.Add(newMergeModel);

            this.RemoveGlassOverlappingWithMerge(newMergeModel.FromPanel + 1, newMergeModel.ToPanel, newMergeModel.FromHorizontal + 1);

            this._appService.ActiveElevation.UpdateModel();

            var newMerge = new MergeDataRow(newMergeModel);
            // IsBusy is raised only when Merges does not already contain the row; SaveMerge clears
            // it later.
            if (!this.Merges.Contains(newMerge))
            {
                IsBusy = true;
                this.Merges.Add(newMerge);
            }

            return newMerge;
        }

        private double GetDefaultAssemblyProfileByType(FramingSystem framingSystem, AssemblyType assemblyType)
        {
            // Uses the profile of the Order 0 assembly of the given type, or the framing system's
            // own profile when there is no such assembly.
            var profile = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0)?.Profile ?? framingSystem.Profile;
            return profile;
        }

        /// <summary>
        /// Base-class hook override; turns the add command off through IsEnabledAddCommand.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledAddCommand = false;
        }

        /// <summary>
        /// Base-class hook override; turns the add command back on.
        /// </summary>
        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledAddCommand = true;
        }
    }
}
