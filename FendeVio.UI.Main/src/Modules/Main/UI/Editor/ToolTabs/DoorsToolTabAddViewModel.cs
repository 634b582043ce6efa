/*
 * Drives the tool tab that adds a door entrance to a span of selected panels on the active
 * elevation and then writes it into the job. OnNavigatedTo must run first: it hooks the drawing
 * selection behavior, loads the vendor and builds a blank Entrance row, and the later commands
 * read Vendor, Entrance and _selectionBehavior without setting them up again. Clicks in the
 * drawing flow through OnSelectedPanelsChanged into SelectedRange, whose setter pushes the
 * selection back to the drawing while a shared suspension flag blocks the echo. Three routes add
 * an entrance: SaveAction for the edited or job-picked entrance, OpenNewEntrance for one built in
 * a dialog, and ChooseEntranceFromCatalog for a vendor one. Each route adds the entrance and its
 * parts to the job cache, applies an EntranceCommand to the elevation and then calls Reset, and
 * all three share the _isSaving and IsBusy flags so a second start is refused while one is
 * running.
 */
using AutoMapper;
using CsvHelper;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.DoorFrames;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Entrances;
using FendeVio.Modules.Main.UI.Entrances;
using FendeVio.Reports.Data;
using FendeVio.Modules.Main.UI.Vendors;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using devDept.Eyeshot.Entities;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI.QuickFilter;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using FendeVio.UI.Main.Modules.EntranceModeling.ViewModels;
using FendeVio.UI.Main.Modules.EntranceModeling.Views;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// RegionManager and WindowManager come from the two Aware interfaces as public settable
    /// properties, not from the constructor. Reset, Deactivate, ActiveElevationChangedHandler and
    /// every dialog-opening method use them, so they must be assigned before any of those run.
    /// </summary>
    public class DoorsToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        /// <summary>
        /// Injected services held for the object's lifetime. None of them is replaced after
        /// construction, so the commands and event handlers can read them without null checks.
        /// </summary>
        private readonly IAppService _appService;
        private readonly CalvaVex.MVVM.Dialogs.IMessageDialog _messageDialog;
        private readonly FendeVio.Modules.Main.Services.IJobOperationsService _jobOperationsService;
        private readonly IApiClient apiClient;
        private readonly IMapper mapper;
        private readonly IDrawingBehaviorsService drawingBehaviorsService;
        private readonly FendeVio.Modules.Main.Services.IUserSettingsService _userSettingsService;
        private readonly FendeVio.Core.Infrastructure.IErrorLogger _errorLogger;
        /// <summary>
        /// Created anew in each OnNavigatedTo and unhooked in Deactivate. It stays null before the
        /// first navigation, which is why the SelectedRange setter checks it before pushing a
        /// selection to the drawing.
        /// </summary>
        private SelectEntrancePanelBehavior _selectionBehavior;
        /// <summary>
        /// Filled only by LoadEntrances. Its CollectionChanged event drives
        /// UpdateEntranceSelectionMessage, and JobHasEntrances reads its count.
        /// </summary>
        public CalvaVex.Mvvm.Collections.ObservableRangeCollection<JobEntranceListItem> JobEntrances { get; } = new();

        /// <summary>
        /// One resolver instance is built in the constructor and reused for every conflict check,
        /// dialog and unfix operation.
        /// </summary>
        private FixedPanelConflictResolver _fixedPanelConflictResolver;
        /// <summary>
        /// Written by CanSaveEntranceFromJob when the selected fixed-width panels clash with the
        /// frame. It is read and then cleared by HandleFixedPanelConflictAsync, so a non-null value
        /// between those two calls is what makes SaveAction show the resolution dialog.
        /// </summary>
        private FixedPanelConflictInfo _pendingConflict;

        /// <summary>
        /// Stores the services, builds the constructor-time commands and fills the hinge filter.
        /// Vendor, Entrance, Scope and Mode are left unset here and are only filled once
        /// OnNavigatedTo has run.
        /// </summary>
        public DoorsToolTabAddViewModel(
            FendeVio.Modules.Main.Services.IAppService appService,
            IEventAggregator eventAggregator,
            CalvaVex.MVVM.Dialogs.IMessageDialog messageDialog,
            FendeVio.Modules.Main.Services.IJobOperationsService jobOperationsService,
            IApiClient apiClient, IMapper mapper,
            IDrawingBehaviorsService drawingBehaviorsService,
            FendeVio.Modules.Main.Services.ILocalUserSettingsService localUserSettingsService,
            FendeVio.Modules.Main.Services.IUserSettingsService userSettingsService,
            FendeVio.Core.Infrastructure.IErrorLogger errorLogger,
            FendeVio.Modules.Main.Services.IEditorPermissionContext editorPermissionContext,
            FendeVio.Core.Infrastructure.IErrorContext errorContext)
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            this._appService = appService;
            this._messageDialog = messageDialog;
            this._jobOperationsService = jobOperationsService;
            this._userSettingsService = userSettingsService;
            this._errorLogger = errorLogger;
            this.apiClient = apiClient;
            this.mapper = mapper;
            this.drawingBehaviorsService = drawingBehaviorsService;
            this._fixedPanelConflictResolver = new FixedPanelConflictResolver();
            CancelCommand = new DelegateCommand(CancelSelection);
            EntranceSelectionMessage = "(No Config Saved)";

            // Prism re-runs HasSelectedDoorFrame when DoorFrameId or the Entrance reference
            // changes. Changes made inside the current Entrance object do not re-evaluate it
            // unless DoorFrameId is also set, which is why every method that swaps the frame also
            // writes DoorFrameId.
            EditDoorFrameCommand = new DelegateCommand(EditDoorFrameAction, HasSelectedDoorFrame)
                .ObservesProperty(() => DoorFrameId)
                .ObservesProperty(() => Entrance);

            BusyMessage = "Loading...";

            // Each enum value of Pivot becomes one EnumItem. The same collection is then passed as
            // the filter field's Items, so the hinge filter offers exactly the enum's values.
            foreach (var item in FendeVio.UI.Common.Extensions.EnumExtensions.ToList(typeof(FendeVio.Models.Pivot)))
            {
                this.Pivots.Add(item);
            }
            // The single quick-filter field filters rows on their HingeName member, using Pivot as
            // the value type.
            FilterableFieldsList.Add(new FendeVio.UI.Common.UI.QuickFilter.FilterField<EnumItem>() { Header = "Hinge", FilterDescriptorMemberName = "HingeName", Items = this.Pivots, Type = typeof(Pivot) });
        }

        public ObservableCollection<EnumItem> Pivots { get; } = new();

        public System.Collections.Generic.List<FendeVio.UI.Common.UI.QuickFilter.FilterField<EnumItem>> FilterableFieldsList { get; set; } = new();

        #region Proprities

        public ICommand CancelCommand { get; set; }
        public ICommand EditDoorFrameCommand { get; set; }
        public ICommand OpenNewDoorFrameCommand { get; set; }
        public DockState Position { get; set; }
        public IWindowManager WindowManager { get; set; }
        /// <summary>
        /// Verticals and Panels are filled by GetVerticalsInformation. RefreshCenterlines reads
        /// Verticals and accepts it being null.
        /// </summary>
        public List<MetaVertical> Verticals { get; set; }
        public List<MetaPanel> Panels { get; set; }

        private EntranceDataRow _entrance;
        /// <summary>
        /// Wrapper row around the entrance model being built. It is replaced on navigation and on
        /// Reset, and each replacement re-evaluates the commands that observe this property.
        /// </summary>
        public EntranceDataRow Entrance
        {
            get { return _entrance; }
            set { SetProperty(ref _entrance, value); }
        }

        private string _entranceSelectionMessage;
        public string EntranceSelectionMessage
        {
            get { return _entranceSelectionMessage; }
            set { SetProperty(ref _entranceSelectionMessage, value); }
        }

        private string _doorFrameId;
        public string DoorFrameId
        {
            get { return _doorFrameId; }
            set { SetProperty(ref _doorFrameId, value); }
        }

        private Vendor _vendor;
        public Vendor Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        /// <summary>
        /// Scope and Mode are copied from the navigation request in OnNavigatedTo. SaveDoorFrame
        /// and SaveDoorLeaf branch on this pair, and Add with Job scope is the pair set by this
        /// tab.
        /// </summary>
        public ObjectScope Scope { get; set; }

        public ModificationMode Mode { get; set; }

        public bool? IsPredefinedSystem { get; private set; }

        public EditEntranceNavigationRequest NavigationRequest { get; private set; }

        private string _doorLeafId;
        public string DoorLeafId
        {
            get { return _doorLeafId; }
            set { SetProperty(ref _doorLeafId, value); }
        }

        /// <summary>
        /// Needs all three of a non-null Entrance, a non-null DoorFrame on it and a non-empty
        /// DoorFrameId. Both the frame-edit and the leaf-pick commands use it, so a leaf can only
        /// be picked once a frame is in place.
        /// </summary>
        private bool HasSelectedDoorFrame()
        {
            if (Entrance != null)
            {
                if (Entrance.DoorFrame == null)
                {
                    return false;
                }
                return !string.IsNullOrEmpty(DoorFrameId);
            }
            return false;
        }

        /// <summary>
        /// Enables the leaf-edit command only when the entrance already holds a leaf, so
        /// EditDoorLeafAction always has something to edit.
        /// </summary>
        private bool HasSelectedDoorLeaf()
        {
            return Entrance != null && Entrance.DoorLeaf1 != null;
        }

        private DelegateCommand _saveCommand;
        /// <summary>
        /// Created lazily on first access. It can run only while IsBusy is false, and observing
        /// IsBusy greys the button out for the whole time a save is in progress.
        /// </summary>
        public DelegateCommand SaveCommand =>
           _saveCommand ?? (_saveCommand = new DelegateCommand(async () => await SaveAction(), () => !IsBusy).ObservesProperty(() => IsBusy));

        /// <summary>
        /// Set by SaveAction, OpenNewEntrance and ChooseEntranceFromCatalog for the length of their
        /// work, and checked alongside IsBusy by the same three methods.
        /// </summary>
        private bool _isSaving = false;
        private bool _isPunch;
        private bool _isFrameMode;

        /// <summary>
        /// Writes its reason into AlertText and returns false on the first structural problem, such
        /// as no elevation, no selection, bad vertical indexes or no matching panels. After that,
        /// entrance checks decide the result only through AlertText. When skipFixedPanelCheck is
        /// true the fixed-panel conflict check is skipped, which SaveAction uses after a conflict
        /// has been resolved.
        /// </summary>
        private bool CanSaveEntranceFromJob(bool skipFixedPanelCheck = false)
        {
            try
            {
                // Cleared first because the final result is read back from AlertText, so a message
                // left over from an earlier call would make this call fail.
                AlertText = "";
                if (_appService.JobDataCache == null || _appService.ActiveElevation == null)
                {
                    AlertText = "No active elevation found.";
                    return false;
                }

                // Read once into a local so all the checks below work on the same metadata
                // instance.
                ElevationMetadata metadata = ElevationMetadata;

                if (metadata == null)
                {
                    AlertText = "Elevation data is invalid.";
                    return false;
                }

                // Null and empty selections are both rejected here, so the Min and Max calls below
                // always have at least one element.
                if (SelectedRange == null || SelectedRange.Length == 0)
                {
                    AlertText = $"One or more panels must be selected.";
                    return false;
                }

                if (metadata.Verticals == null)
                {
                    AlertText = "No valid verticals in elevation.";
                    return false;
                }

                // Panel N sits between vertical N-1 and vertical N, so the span's left edge is the
                // vertical before the lowest panel and its right edge is the vertical at the
                // highest panel. For example, panels 2 to 4 give verticals 1 and 4.
                int leftVertIndex = SelectedRange.Min() - 1;
                int rightVertIndex = SelectedRange.Max();

                // Guards the vertical lookups below. For example, a selection containing panel 0
                // gives leftVertIndex -1 and fails here, and a last panel number equal to the
                // vertical count fails the right-hand check.
                if (leftVertIndex < 0 || leftVertIndex >= metadata.Verticals.Count)
                {
                    AlertText = "Invalid left vertical index.";
                    return false;
                }

                if (rightVertIndex < 0 || rightVertIndex >= metadata.Verticals.Count)
                {
                    AlertText = "Invalid right vertical index.";
                    return false;
                }

                // Handle punch opening case where verticals might not have assemblies
                FramingSystemAssembly leftVert = metadata.Verticals[leftVertIndex].Assembly as FramingSystemAssembly;
                FramingSystemAssembly rightVert = metadata.Verticals[rightVertIndex].Assembly as FramingSystemAssembly;

                // The missing-assembly check runs only when every vertical carries a framing
                // assembly. If any vertical lacks one, as in a punch opening, null left or right
                // verticals are accepted.
                bool showError = metadata.Verticals.All(v => v.Assembly is FramingSystemAssembly);

                if (showError)
                {
                    if (leftVert == null || rightVert == null)
                    {
                        AlertText = "Invalid vertical data in elevation.";
                        return false;
                    }
                }

                // Collects the MetaPanel objects for the selected span, which the fixed-width and
                // bulkhead checks below inspect.
                List<MetaPanel> selectedPanels = new();

                if (SelectedRange.Length > 1)
                {
                    // With two entries SelectedRange holds the first and last panel of the span,
                    // so every panel number between them is included. For example, [2, 4] selects
                    // panels 2, 3 and 4.
                    selectedPanels = metadata.Panels.FindAll(x => Enumerable.Range(SelectedRange[0], SelectedRange[1] - SelectedRange[0] + 1).Contains(x.Number));
                }
                else
                {
                    // A one-entry range is matched directly, so it selects the panel whose Number
                    // equals that entry.
                    selectedPanels = metadata.Panels.FindAll(x => SelectedRange.Contains(x.Number));
                }

                // Fails when no metadata panel carries a selected number, even if the numbers
                // passed the vertical index checks.
                if (selectedPanels.Count == 0)
                {
                    AlertText = "No valid panels.";
                    return false;
                }

                // From here the checks form one else-if chain, so AlertText holds only the first
                // failure found. The profile check after the chain only shows a toast and does not
                // change AlertText.
                if (Entrance == null)
                {
                    AlertText = "No valid entrance found.";
                }
                else if (Entrance.DoorFrame == null && Entrance.DoorLeaf1 == null)
                {
                    AlertText = "Entrance must have a valid door frame.";
                }
                else if (Entrance.HasErrors)
                {
                    AlertText = "Entrance has errors.";
                }
                else if (!Entrance.IsValid)
                {
                    AlertText = "Door frame and door leaf must have matching heights, widths and hand swing type.";
                }
                else if (!IsSelectedPanelsValid(SelectedRange))
                {
                    AlertText = $"Selected panels are not valid.";
                }
                else if (Entrance.DoorFrame == null && SelectedEntrance == null)
                {
                    AlertText = $"Preconfigured entrance missing a valid door frame.";
                }
                else if (EntranceMarkValidator.IsMarkInUse(_appService.Job, ActiveElevation, DoorMark))
                {
                    AlertText = $"Door mark \"{DoorMark}\" is already used on this job. Each mark must be unique.";
                }
                else
                {
                    // The conflict check needs every selected panel to be fixed width. A detected
                    // conflict is stored in _pendingConflict and still sets AlertText, so the
                    // first validation returns false, and SaveAction then offers the resolution
                    // dialog.
                    if (!skipFixedPanelCheck && selectedPanels.All(x => x.IsFixedWidth))
                    {
                        // Uses the underlying entrance model and the active elevation model. The
                        // conflict check is skipped when either of them is null.
                        Entrance entrance = Entrance.Model;
                        Elevation? elevation = _appService.ActiveElevation?.Model;
                        if (entrance != null && elevation != null)
                        {
                            _pendingConflict = _fixedPanelConflictResolver.CheckForConflict(
                                metadata, SelectedRange, entrance, elevation);

                            if (_pendingConflict != null)
                            {
                                AlertText = $"All panels are fixed width - click Save to resolve.";
                            }
                        }
                    }
                    // This runs after the conflict check, so a bulkhead message replaces the
                    // fixed-panel message in AlertText. The result is still false either way.
                    if (selectedPanels.Any(x => x.BulkheadHeight > 0))
                    {
                        AlertText = $"Selected panels cannot contain a bulkhead.";
                    }
                }
                // Runs whether or not a failure was found, so the profile warning toast can appear
                // next to a failed validation.
                FramingSystemProfileCheck(metadata);
                // Success is signalled by AlertText staying empty. Any branch that writes a
                // message makes the whole validation fail.
                if (AlertText == "")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown as a toast, logged and turned into a generic alert. The
                // caller then sees false, just as for an ordinary failed check.
                QuickToaster?.ShowError($"Error validating entrance: {ex.Message}");
                _errorLogger.Catch(ex, true);
                AlertText = "An error occurred while validating the entrance.";
                return false;
            }
        }

        /// <summary>
        /// This method only warns and never blocks a save. A value of 0 in messageProfile means "no
        /// mismatch", so a frame whose DefaultProfile is itself 0 never triggers the warning.
        /// </summary>
        private void FramingSystemProfileCheck(ElevationMetadata metadata)
        {
            if (metadata.FramingSystem != null)
            {
                double messageProfile = 0;
                // Kept in a local only for the warning text. Which profile is compared is decided
                // below.
                double framingSystemProfile = metadata.FramingSystem.Profile;
                // The picked job entrance takes precedence over the entrance being edited when
                // choosing which frame profile to compare. Subframes are never compared.
                if (SelectedEntrance != null)
                {
                    // Compares the selected job entrance's frame default profile with the framing
                    // system's profile. For example, a system profile of 4.5 and a frame default
                    // of 6 put 6 into messageProfile and raise the warning.
                    if (SelectedEntrance.System.DoorFrame.FrameType != DoorFrameType.Subframe && metadata.FramingSystem.Profile != SelectedEntrance.System.DoorFrame.DefaultProfile)
                    {
                        messageProfile = SelectedEntrance.System.DoorFrame.DefaultProfile;
                    }
                }
                else if (Entrance?.DoorFrame != null)
                {
                    if (Entrance.DoorFrame.FrameType != DoorFrameType.Subframe && metadata.FramingSystem.Profile != Entrance.DoorFrame.DefaultProfile)
                    {
                        messageProfile = Entrance.DoorFrame.DefaultProfile;
                    }
                }
                if (messageProfile != 0)
                {
                    // Shown with Toaster rather than AlertText, so it never changes what
                    // CanSaveEntranceFromJob returns.
                    Toaster.ShowWarning($"Selected Door Frame Profile: \n({messageProfile}) \nNot the Same as \nFraming System Profile. \n({framingSystemProfile})");
                }
            }
        }

        /// <summary>
        /// This returns true only when the user chose a resolution. Cancelling or closing the
        /// dialog clears the pending conflict, which makes SaveAction stop without saving.
        /// </summary>
        private async Task<bool> HandleFixedPanelConflictAsync()
        {
            // Returns false without a dialog when there is no conflict or no active elevation.
            // SaveAction then stops without saving.
            if (_pendingConflict == null || _appService.ActiveElevation == null)
                return false;

            // Falls back to false when the job or its vendor is missing. The value is passed to
            // the dialog together with the widths it shows.
            bool isMetric = _appService.Job?.Vendor?.IsMetric ?? false;
            // The mark and description of the active elevation are passed to the dialog for
            // display.
            string markDescription = Elevation.GetMarkAndDescription(_appService.ActiveElevation.Model);

            var dialogResult = _fixedPanelConflictResolver.ShowConflictDialog(
                markDescription,
                _pendingConflict.StartPanel,
                _pendingConflict.EndPanel,
                _pendingConflict.DoorFrameWidth,
                _pendingConflict.FixedPanelsWidth,
                isMetric);

            // A null result is treated the same as an explicit Cancel.
            if (dialogResult == null || dialogResult.Choice == CalvaVex.MVVM.Dialogs.FixedPanelConflictChoice.Cancel)
            {
                _pendingConflict = null;
                return false;
            }

            // These are the panel numbers from StartPanel through EndPanel inclusive. For example,
            // 3 to 5 gives [3, 4, 5].
            int[] entrancePanelNumbers = Enumerable.Range(
                    _pendingConflict.StartPanel,
                    _pendingConflict.EndPanel - _pendingConflict.StartPanel + 1)
                .ToArray();

            switch (dialogResult.Choice)
            {
                case CalvaVex.MVVM.Dialogs.FixedPanelConflictChoice.IncreaseDoorFrame:
                    if (Entrance?.DoorFrame != null)
                    {
                        // The frame is deep-copied and given a new id, so the widened frame does
                        // not overwrite the frame that other entrances may reference by its old
                        // id.
                        DoorFrame newDoorFrame = Entrance.DoorFrame.DeepCopy();
                        newDoorFrame.Id = ObjectId.GenerateNewId().ToString();
                        // Keeps the gap between the conflict's frame width and the frame's own
                        // width while matching the fixed panels. For example, FixedPanelsWidth 40,
                        // conflict DoorFrameWidth 38 and frame Width 36 give 40 - (38 - 36) = 38.
                        newDoorFrame.Width = _pendingConflict.FixedPanelsWidth - (_pendingConflict.DoorFrameWidth - Entrance.DoorFrame.Width);
                        Entrance.DoorFrame = newDoorFrame;
                        Entrance.DoorFrameId = newDoorFrame.Id;
                        DoorFrameId = newDoorFrame.Id;

                        // The leaf opening width is kept equal to the new frame width. Otherwise
                        // Entrance.IsValid, which requires matching widths, would fail on the
                        // re-check that follows.
                        if (Entrance.DoorLeaf1 != null)
                        {
                            FendeVio.Models.DoorLeaf newDoorLeaf = Entrance.DoorLeaf1.DeepCopy();
                            newDoorLeaf.Id = ObjectId.GenerateNewId().ToString();
                            newDoorLeaf.OpeningWidth = newDoorFrame.Width;
                            Entrance.DoorLeaf1 = newDoorLeaf;
                            Entrance.DoorLeaf1Id = newDoorLeaf.Id;
                            DoorLeafId = newDoorLeaf.Id;
                        }
                    }

                    // Widening the frame also unfixes the entrance panels, so the fixed panels no
                    // longer constrain the drawing.
                    await _fixedPanelConflictResolver.ResolveByUnfixingPanelsAsync(_appService.ActiveElevation, entrancePanelNumbers);
                    // Reports the panel width that was targeted, formatted to two decimals.
                    QuickToaster?.ShowSuccess($"Door frame width adjusted to {_pendingConflict.FixedPanelsWidth:F2}");
                    break;

                case CalvaVex.MVVM.Dialogs.FixedPanelConflictChoice.UnfixPanels:
                    // Removes the fixed-width commands for the span's panels and leaves the
                    // entrance unchanged.
                    await _fixedPanelConflictResolver.ResolveByUnfixingPanelsAsync(_appService.ActiveElevation, entrancePanelNumbers);
                    QuickToaster?.ShowSuccess("Fixed width commands removed for entrance panels.");
                    break;

                // This choice makes no change to the drawing but still returns true, so the save
                // goes ahead with the conflict left in place.
                case CalvaVex.MVVM.Dialogs.FixedPanelConflictChoice.AddToAlerts:
                    QuickToaster?.ShowInformation("The conflict will be added to Job Alerts.");
                    break;
            }

            // Cleared after every non-cancel choice, so the re-validation that SaveAction runs
            // next starts without a stale conflict.
            _pendingConflict = null;
            return true;
        }

        /// <summary>
        /// Hooked to JobEntrances.CollectionChanged in OnNavigatedTo. It runs on every change,
        /// including the Clear at the start of LoadEntrances, so the message flips back to "(No
        /// Config Saved)" whenever the list is empty.
        /// </summary>
        private void UpdateEntranceSelectionMessage(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (JobEntrances.Count() == 0)
            {
                EntranceSelectionMessage = "(No Config Saved)";
                return;
            }

            EntranceSelectionMessage = "(Select a Config)";
        }

        /// <summary>
        /// _isSaving together with IsBusy guards against re-entry, so a second click while a save
        /// is awaiting returns immediately.
        /// </summary>
        public async Task SaveAction()
        {
            // Both flags are checked because OpenNewEntrance and ChooseEntranceFromCatalog set
            // them too, so a save cannot start while one of those routes is running.
            if (_isSaving || IsBusy)
                return;

            _isSaving = true;
            BusyMessage = "Saving...";
            IsBusy = true;

            // The first validation may record a conflict in _pendingConflict and return false. The
            // block below decides whether that false result stands.
            bool canSave = CanSaveEntranceFromJob();

            // After a resolution, validation runs again with the fixed-panel check skipped.
            // Running it normally would find the same conflict again and loop; the re-check still
            // catches anything else the resolution changed.
            if (_pendingConflict != null)
            {
                bool resolved = await HandleFixedPanelConflictAsync();
                if (!resolved)
                {
                    IsBusy = false;
                    _isSaving = false;
                    return;
                }
                canSave = CanSaveEntranceFromJob(skipFixedPanelCheck: true);
            }

            // The early returns above and here sit outside the try block, so they must reset
            // IsBusy and _isSaving themselves; the finally block does not cover them.
            if (!canSave)
            {
                IsBusy = false;
                _isSaving = false;
                return;
            }
            // Cleared so any fixed-panel or validation text left from the checks above is not
            // shown while the save runs.
            AlertText = "";
            try
            {
                if (Entrance == null)
                {
                    throw new NullReferenceException("Entrance is null. Cannot execute SaveAction().");
                }

                // A failed wrapper validation ends the save silently. The finally block still
                // resets IsBusy and _isSaving.
                if (!Entrance.Validate())
                {
                    return;
                }

                Entrance entrance = Entrance.Model;
                // Needs Vendor, which OnNavigatedTo loads. The vendor and dataset are stamped on
                // the model before the frame and leaf are saved.
                entrance.VendorId = Vendor.Id;
                entrance.DatasetId = _appService.DatasetId;
                // The frame must be saved before its Id is copied onto the entrance, because
                // SaveDoorFrame can assign a new Id in Add/Job mode.
                await SaveDoorFrame(entrance);
                entrance.DoorFrameId = entrance.DoorFrame.Id;
                // SaveDoorLeaf may replace DoorLeaf1 with a new object, so the id is read
                // afterwards. When there is no leaf, DoorLeaf1Id becomes null.
                await SaveDoorLeaf(entrance);
                entrance.DoorLeaf1Id = entrance.DoorLeaf1?.Id;

                // In Add mode the entrance gets a new id here. AddEntranceAndReferencedPartsToJob
                // then replaces it again.
                if (Mode == ModificationMode.Create) entrance.Id = ObjectId.GenerateNewId().ToString();
                if (entrance == null) return;
                // The entrance and its parts go into the job cache before the elevation command
                // that references the entrance's id is added. Reset runs last, clearing the
                // selection only after the command has been applied.
                await AddEntranceAndReferencedPartsToJob(entrance);
                await ApplyEntranceCommandToActiveElevation(entrance);
                Reset();
            }
            catch (Exception ex)
            {
                // Any failure in the save steps is logged. Reset is then skipped, so the user's
                // selection and entrance stay in place.
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsBusy = false;
                _isSaving = false;
            }
        }


        /// <summary>
        /// In Add/Job mode the frame object on the entrance is re-identified in place with a new
        /// id, dataset and vendor. Other mode and scope combinations leave it unchanged, except
        /// Edit/Job, which throws.
        /// </summary>
        private async Task SaveDoorFrame(Entrance entrance)
        {
            // Contains no awaited work, so it completes synchronously. Only the Create and Job
            // pair changes anything.
            if (Mode == ModificationMode.Create && Scope == ObjectScope.Job)
            {
                string vendorId = Vendor.Id;
                string datasetId = _appService.DatasetId;
                // The frame is deep-copied before being re-identified, so the object it was copied
                // from keeps its original id, dataset and vendor.
                DoorFrame newDoorFrame = entrance.DoorFrame.DeepCopy();
                newDoorFrame.Id = ObjectId.GenerateNewId().ToString();
                entrance.DoorFrame = newDoorFrame;
                newDoorFrame.DatasetId = datasetId;
                newDoorFrame.VendorId = vendorId;
                DoorFrameId = newDoorFrame.Id;
            }
            else if (Mode == ModificationMode.Edit && Scope == ObjectScope.Job)
            {
                throw new NotSupportedException("Saving in Edit Mode with Job Scope is not yet supported in EditEntranceViewModel.SaveAction");
            }
        }

        /// <summary>
        /// Returns at once when there is no leaf. Otherwise the first branch that matches decides:
        /// a catalog-scope leaf with no DatasetId is replaced through the API, Create with Job
        /// scope makes a renamed local copy, and Edit with Job scope throws.
        /// </summary>
        private async Task SaveDoorLeaf(Entrance entrance)
        {
            if (entrance.DoorLeaf1 == null)
                return;

            // A leaf with no DatasetId in vendor scope is a predefined catalog leaf, so a user
            // copy is created through the API and replaces it.
            if (entrance.DoorLeaf1.DatasetId == null && Scope == ObjectScope.Catalog)
            {
                await CreateUserDoorLeafFromPredefined(entrance);
            }
            else if (Mode == ModificationMode.Create && Scope == ObjectScope.Job)
            {
                string vendorId = Vendor.Id;
                string datasetId = _appService.DatasetId;
                DoorLeaf newDoorLeaf = entrance.DoorLeaf1.DeepCopy();
                newDoorLeaf.Id = ObjectId.GenerateNewId().ToString();
                entrance.DoorLeaf1 = newDoorLeaf;
                newDoorLeaf.DatasetId = datasetId;
                newDoorLeaf.VendorId = vendorId;
                DoorLeafId = newDoorLeaf.Id;
            }
            else if (Mode == ModificationMode.Edit && Scope == ObjectScope.Job)
            {
                throw new NotSupportedException("Saving in Edit Mode with Job Scope is not yet supported in EditEntranceViewModel.SaveAction");
            }
        }

        /// <summary>
        /// Maps the current frame to a create request with AutoMapper, sets the vendor and dataset,
        /// creates it through the API and puts the returned frame and its id on the entrance and on
        /// this object.
        /// </summary>
        private async Task CreateUserDoorFrameFromPredefined(Entrance entrance)
        {
            CreateDoorFrameRequest request = mapper.Map<CreateDoorFrameRequest>(entrance.DoorFrame);
            request.VendorId = Vendor.Id;
            request.DatasetId = _appService.DatasetId;
            DoorFrame newDoorFrame = await apiClient.DoorFrames.CreateAsync(request);
            entrance.DoorFrameId = newDoorFrame.Id;
            entrance.DoorFrame = newDoorFrame;
            entrance.DoorFrame.Id = newDoorFrame.Id;
            DoorFrameId = newDoorFrame.Id;
        }

        /// <summary>
        /// Same pattern for the leaf. The server-created leaf replaces DoorLeaf1, and its id is
        /// written to the entrance and to DoorLeafId.
        /// </summary>
        private async Task CreateUserDoorLeafFromPredefined(Entrance entrance)
        {
            CreateDoorLeafRequest request = mapper.Map<CreateDoorLeafRequest>(entrance.DoorLeaf1);
            request.VendorId = Vendor.Id;
            request.DatasetId = _appService.DatasetId;
            DoorLeaf newDoorLeaf = await apiClient.DoorLeaves.CreateAsync(request);
            entrance.DoorLeaf1Id = newDoorLeaf.Id;
            entrance.DoorLeaf1 = newDoorLeaf;
            DoorLeafId = newDoorLeaf.Id;
        }


        private DelegateCommand _selectDoorLeafCommand;
        /// <summary>
        /// Uses the frame predicate, because the picker request is built from the entrance's
        /// current DoorFrame.
        /// </summary>
        public DelegateCommand SelectDoorLeafCommand =>
            _selectDoorLeafCommand ?? (_selectDoorLeafCommand = new DelegateCommand(SelectDoorLeafAction, HasSelectedDoorFrame)
                .ObservesProperty(() => DoorFrameId)
                .ObservesProperty(() => Entrance));

        private void SelectDoorLeafAction()
        {
            try
            {
                // The picker receives the vendor id and the current frame. Vendor and
                // Entrance.DoorFrame must both be set, and the catch block logs any failure.
                DoorLeavesPickerRequest request = new DoorLeavesPickerRequest(Vendor.Id, Entrance.DoorFrame);
                object result = WindowManager.ShowDialog("DoorLeavesPickerView", request);
                // Any result that is not a DoorLeaf, including a cancelled dialog, leaves the
                // entrance unchanged.
                DoorLeaf doorLeaf = result as DoorLeaf;
                if (doorLeaf == null)
                {
                    return;
                }

                Entrance.DoorLeaf1Id = doorLeaf.Id;
                Entrance.DoorLeaf1 = doorLeaf;
                DoorLeafId = Entrance.DoorLeaf1Id;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        private DelegateCommand _selectedDoorFrameCommand;
        /// <summary>
        /// Has no can-execute predicate, so it is always enabled. The DoorFrameId observation only
        /// re-raises CanExecuteChanged.
        /// </summary>
        public DelegateCommand SelectDoorFrameCommand =>
            _selectedDoorFrameCommand ?? (_selectedDoorFrameCommand = new DelegateCommand(async () => await SelectDoorFrameAction()).ObservesProperty(() => DoorFrameId));


        public async Task SelectDoorFrameAction()
        {
            try
            {
                // The picker is given the vendor id and the current Scope.
                DoorFramesPickerRequest request = new DoorFramesPickerRequest(Vendor.Id, Scope);
                object result = WindowManager.ShowDialog("DoorFramesPickerView", request);
                DoorFrame doorFrame = result as DoorFrame;
                if (doorFrame == null)
                {
                    return;
                }

                // The id from the picker is applied first. The frame is then reloaded in full from
                // the predefined or the user endpoint, depending on whether it has a DatasetId.
                DoorFrameId = Entrance.DoorFrameId = doorFrame.Id;
                Entrance.DoorFrame = doorFrame;

                DoorFrame frame;
                if (doorFrame.DatasetId == null)
                {
                    // Predefined frames are fetched with the vendor's ParentId, and user frames
                    // with the vendor id taken from the request.
                    frame = await apiClient.DoorFrames.GetPredefinedAsync(DoorFrameId, Vendor.ParentId);
                }
                else
                {
                    frame = await apiClient.DoorFrames.GetByIdAsync(DoorFrameId, request.VendorId);
                }
                // The full frame loaded from the API replaces the picker's object, and its id is
                // written to both the entrance and DoorFrameId.
                Entrance.DoorFrame = frame;
                Entrance.DoorFrameId = frame.Id;
                DoorFrameId = frame.Id;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        private string _doorFrameDescription;
        public string DoorFrameDescription
        {
            get { return _doorFrameDescription; }
            set { SetProperty(ref _doorFrameDescription, value); }
        }

        private string _doorLeafDescription;
        public string DoorLeafDescription
        {
            get { return _doorLeafDescription; }
            set { SetProperty(ref _doorLeafDescription, value); }
        }

        private bool _isEnabledCancelCommand = true;
        public bool IsEnabledCancelCommand
        {
            get { return _isEnabledCancelCommand; }
            set { SetProperty(ref _isEnabledCancelCommand, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool IsPunch
        {
            get { return _isPunch; }
            set { SetProperty(ref _isPunch, value); }
        }

        /// <summary>
        /// ShowFrameMode depends on this value, so its change notification is raised by hand after
        /// the set.
        /// </summary>
        public bool IsFrameMode
        {
            get { return _isFrameMode; }
            set
            {
                SetProperty(ref _isFrameMode, value);
                RaisePropertyChanged(nameof(ShowFrameMode));
            }
        }

        /// <summary>
        /// Computed from the list count and not stored. LoadEntrances raises its change
        /// notification after refilling the list.
        /// </summary>
        public bool JobHasEntrances
        {
            get
            {
                return JobEntrances.Count > 0;
            }
        }

        private string _busyMessage;
        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }


        private JobEntranceListItem? _selectedEntrance;
        /// <summary>
        /// A job entrance picked from the list. When it is set, it takes precedence over Entrance
        /// in FramingSystemProfileCheck, and it is cleared by OpenNewEntrance and
        /// ChooseEntranceFromCatalog.
        /// </summary>
        public JobEntranceListItem? SelectedEntrance
        {
            get { return _selectedEntrance; }
            set { SetProperty(ref _selectedEntrance, value); }
        }


        private bool _choiceViewShown = true;
        public bool ChoiceViewShown
        {
            get { return _choiceViewShown; }
            set { SetProperty(ref _choiceViewShown, value); }
        }


        private string _alertText;
        /// <summary>
        /// Holds the single message shown to the user. CanSaveEntranceFromJob also treats an empty
        /// value as its success signal.
        /// </summary>
        public string AlertText
        {
            get { return _alertText; }
            set { SetProperty(ref _alertText, value); }
        }


        private string _doorMark;
        public string DoorMark
        {
            get { return _doorMark; }
            set { SetProperty(ref _doorMark, value); }
        }


        private int[] _selectedRange;
        /// <summary>
        /// Holds panel numbers. It is empty, a single panel, or a first and last panel in ascending
        /// order, because OnSelectedPanelsChanged sorts the two clicked panels. Code that builds
        /// entrance commands reads [0] as the start and [1] or [^1] as the end.
        /// </summary>
        public int[] SelectedRange
        {
            get { return _selectedRange; }

            set
            {
                // Notifications are suspended while the drawing selection is updated from this
                // setter. Otherwise the behavior's change event would re-enter
                // OnSelectedPanelsChanged and write SelectedRange again.
                _selectionChangedNotificationsAreSuspended = true;
                try
                {
                    SetProperty(ref _selectedRange, value);
                    if (_selectionBehavior != null)
                    {
                        _selectionBehavior.SelectPanels(_selectedRange);
                    }
                    // The two derived properties depend on this value, so their notifications are
                    // raised after every set, including sets to the same array.
                    RaisePropertyChanged(nameof(ArePanelsSelected));
                    RaisePropertyChanged(nameof(ShowFrameMode));
                }
                finally
                {
                    _selectionChangedNotificationsAreSuspended = false;
                }
            }
        }

        private bool _newDoor;
        public bool NewDoor
        {
            get { return _newDoor; }
            set { SetProperty(ref _newDoor, value); }
        }

        /// <summary>
        /// Set by the choose commands and cleared by Reset.
        /// </summary>
        public bool FromJob { get; set; }
        public bool FromVendor { get; set; }


        private bool _entrancePickerShown = false;
        public bool EntrancePickerShown
        {
            get { return _entrancePickerShown; }
            set { SetProperty(ref _entrancePickerShown, value); }
        }

        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// False for both a null and an empty array. OpenEntranceFromVendorCommand is enabled from
        /// this value.
        /// </summary>
        public bool ArePanelsSelected
        {
            get
            {
                if (SelectedRange == null) return false;
                else return SelectedRange.Length != 0;
            }
        }


        public bool ShowFrameMode
        {
            get
            {
                return ArePanelsSelected && IsFrameMode;
            }
        }

        /// <summary>
        /// The centerline list is snapshotted by cloning before it is cleared. Positions are
        /// refreshed from the current verticals, and then the clones are added back.
        /// </summary>
        private async void RefreshCenterlines()
        {
            List<CenterLine> clonedCenterLines = _appService.ActiveElevation.Model.CenterLines.Select(x => (CenterLine)x.Clone()).ToList();

            // notInDrawingCls holds the same clone objects as clonedCenterLines, so updating
            // positions in the loop also updates the full list that is added back. Clones with
            // IsNotInDrawing set go back with their old position.
            List<CenterLine> notInDrawingCls = clonedCenterLines.Where(x => !x.IsNotInDrawing).ToList();
            _appService.ActiveElevation.Model.CenterLines.Clear();
            foreach (CenterLine centerLine in notInDrawingCls)
            {
                // Update the original position of the centerlines since there might have been changes to a flooded vertical 
                centerLine.OriginalPosition = Verticals?.FirstOrDefault(x => x.VerticalNumber == centerLine.VerticalNumber)?.CenterX ?? centerLine.OriginalPosition;
            }
            _appService.ActiveElevation.Model.CenterLines.AddRange(clonedCenterLines);
            // The elevation is reprocessed after the centerlines are restored, and only then is
            // the job sent to the API.
            await _appService.ProcessElevation(_appService.ActiveElevation.Model);
            await apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }


        #endregion

        public DelegateCommand AddNewDoorCommand { get; set; }

        /// <summary>
        /// Requires a selection whose first panel is above 0 and throws otherwise. The callers'
        /// catch blocks log that throw.
        /// </summary>
        private async Task AddEntranceFromVendor(FendeVio.Models.Entrance vendorEntrance)
        {
            if (SelectedRange.Length == 0 || SelectedRange[0] <= 0)
            {
                throw new InvalidOperationException("Cannot add entrance to vendor without a valid panel.");
            }

            // A vendor entrance with no DatasetId is loaded through the predefined endpoints. Any
            // other is loaded through the user endpoints.
            FendeVio.Models.Entrance fetchedEntrance = await GetEntranceAndReferencedSystems(vendorEntrance.Id, vendorEntrance.DatasetId == null);

            await AddEntranceAndReferencedPartsToJob(fetchedEntrance);
            await ApplyEntranceCommandToActiveElevation(fetchedEntrance);
            // Uses the fetched frame's height with the first and last entries of the selection as
            // the panel span.
            RemoveGlassOverlappingWithEntrance(SelectedRange[0], SelectedRange[^1], fetchedEntrance.DoorFrame.Height);
        }


        /// <summary>
        /// Builds the EntranceCommand from the selection and DoorMark, adds it to the active
        /// elevation, cuts the glass in the opening, drops generated splice and sill-receptor
        /// commands, then reprocesses and patches the job.
        /// </summary>
        private async Task ApplyEntranceCommandToActiveElevation(Entrance entranceSystem)
        {

            // A one-entry range means a single-panel entrance, so StartPanel and EndPanel are set
            // to the same panel.
            EntranceCommand entranceCommand = new()
            {
                EntranceId = entranceSystem.Id,
                Code = DoorMark?.Trim() ?? "",
                StartPanel = SelectedRange[0],
                EndPanel = SelectedRange.Length > 1 ? SelectedRange[1] : SelectedRange[0],
            };

            // When there is no active elevation, the command built above is discarded and nothing
            // is changed or saved.
            ElevationWrapper elev = _appService.ActiveElevation;
            if (elev is null)
                return;

            // Add and process
            elev.ElevationCommands.Add(entranceCommand);

            // Cut glass above the entrance opening
            if (entranceSystem.DoorFrame != null)
            {
                RemoveGlassOverlappingWithEntrance(SelectedRange[0], SelectedRange[^1], entranceSystem.DoorFrame.Height);
            }

            // Enumerable.Range takes a start and a count, so the count here is the number of
            // verticals from the span's left edge to its right edge. For example, panels 2 to 3
            // give start 1 and count 3, which is indexes 1, 2 and 3.
            List<int> affectedIndexes = Enumerable.Range(
                Math.Min(entranceCommand.StartPanel, entranceCommand.EndPanel) - 1,
                Math.Abs(entranceCommand.EndPanel - entranceCommand.StartPanel) + 2).ToList();
            SpliceCascades.RemoveGeneratedVerticalSpliceCommands(ActiveElevation, affectedIndexes);
            // Generated splice and sill-receptor commands are removed before the model is updated
            // and the elevation is reprocessed.
            SpliceCascades.RemoveGeneratedSillReceptorCommands(elev);
            
            // UpdateModel runs before the active elevation is processed, and the processed job is
            // then sent with UpdateJob.
            elev.UpdateModel();
            await _appService.ProcessActiveElevation();

            await apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }

        /// <summary>
        /// Loads the entrance, always its frame, and the leaf only when DoorLeaf1Id is set, all
        /// from either the predefined or the user endpoints. The VendorId stored on the entrance is
        /// used for the part lookups.
        /// </summary>
        private async Task<FendeVio.Models.Entrance> GetEntranceAndReferencedSystems(string vendorEntranceId, bool isPredefined)
        {
            FendeVio.Models.Entrance fetchedEntrance;
            if (isPredefined)
            {
                fetchedEntrance = await apiClient.Entrances.GetPredefinedAsync(vendorEntranceId);
                fetchedEntrance.DoorFrame = await apiClient.DoorFrames.GetPredefinedAsync(fetchedEntrance.DoorFrameId, fetchedEntrance.VendorId);
                if (fetchedEntrance.DoorLeaf1Id != null)
                    fetchedEntrance.DoorLeaf1 = await apiClient.DoorLeaves.GetPredefinedAsync(fetchedEntrance.DoorLeaf1Id, fetchedEntrance.VendorId);
            }
            else
            {
                fetchedEntrance = await apiClient.Entrances.GetAsync(vendorEntranceId);
                fetchedEntrance.DoorFrame = await apiClient.DoorFrames.GetByIdAsync(fetchedEntrance.DoorFrameId, fetchedEntrance.VendorId);
                if (fetchedEntrance.DoorLeaf1Id != null)
                    fetchedEntrance.DoorLeaf1 = await apiClient.DoorLeaves.GetByIdAsync(fetchedEntrance.DoorLeaf1Id, fetchedEntrance.VendorId);
            }
            return fetchedEntrance;
        }

        /// <summary>
        /// Stops with a warning for an entrance object already in the cache. Otherwise it gives the
        /// entrance a new id, makes sure its frame and leaf parts are in the job, and then adds it.
        /// Because of the new id, the EntranceCommand built afterwards refers to the id assigned
        /// here.
        /// </summary>
        private async Task AddEntranceAndReferencedPartsToJob(Entrance fetchedEntrance)
        {
            var jobCache = _appService.JobDataCache;
            // This compares by reference, so only the same entrance object counts as a duplicate.
            // A separately fetched copy with equal data is not caught here.
            if (jobCache.Entrances.Any(e => e == fetchedEntrance))
            {
                QuickToaster?.ShowWarning("This entrance has already been added to the job.");
                return;
            }

            // Generate a new ID so it doesn't conflict with the JobCache.
            fetchedEntrance.Id = ObjectId.GenerateNewId().ToString();
            // The frame's parts are ensured before the entrance is added, and the leaf's parts
            // only when a leaf exists.
            await _jobOperationsService.EnsureDoorFramePartsAreInJob(jobCache, fetchedEntrance.DoorFrame);
            if (fetchedEntrance.DoorLeaf1 != null)
                await _jobOperationsService.EnsureDoorLeafPartsAreInJob(jobCache, fetchedEntrance.DoorLeaf1);

            jobCache.AddEntrance(fetchedEntrance);
        }

        /// <summary>
        /// Returns the tab to its choice view and clears the mark and selection. Clearing
        /// SelectedRange also clears the drawing selection through its setter. It then navigates
        /// the region and starts a fresh entrance with a new id, which needs Vendor and
        /// RegionManager to be set. Unlike OnNavigatedTo, it gives the new entrance no Description.
        /// </summary>
        private void Reset()
        {
            ChoiceViewShown = true;
            EntrancePickerShown = false;
            NewDoor = false;
            FromVendor = false;
            FromJob = false;

            DoorFrameDescription = string.Empty;
            DoorLeafDescription = string.Empty;
            DoorMark = null;
            SelectedRange = [];
            RegionManager.RequestNavigate("EntranceToolTabRegion", "DoorsToolTabView");

            Entrance = new(new Entrance()
            {
                Id = ObjectId.GenerateNewId().ToString(),
                VendorId = Vendor.Id
            });
        }

        private ICommand _chooseEntranceFromJob;
        public ICommand ChooseEntranceFromJobCommand => _chooseEntranceFromJob ??= (_chooseEntranceFromJob = new DelegateCommand(ChooseEntranceFromJobCommandExecute));

        /// <summary>
        /// Shows the picker, marks the job source and reloads the job entrances so the list
        /// reflects the current cache. Any exception is logged.
        /// </summary>
        private void ChooseEntranceFromJobCommandExecute()
        {
            try
            {
                EntrancePickerShown = true;
                FromJob = true;
                LoadEntrances();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        private ICommand _createNewEntranceCommand;
        public ICommand CreateNewEntranceCommand => _createNewEntranceCommand ??= (_createNewEntranceCommand = new DelegateCommand(OpenNewEntrance));

        /// <summary>
        /// Runs as async void, so every failure must be caught below. The mark is checked before
        /// the busy flags are set, so a duplicate mark leaves the tab idle with its alert shown.
        /// </summary>
        private async void OpenNewEntrance()
        {
            if (_isSaving || IsBusy) return;
            if (!ValidateDoorMarkIsUnique()) return;

            _isSaving = true;
            IsBusy = true;

            try
            {
                // A punch opening is always saved against panel 1, whatever is selected in the
                // drawing.
                if (_appService.ActiveElevation.IsPunchOpening)
                {
                    SelectedRange = [1];
                }

                EntrancePickerShown = false;
                SelectedEntrance = null;
                bool hasPressurePlates = _appService.ActiveElevation.FramingSystem.HasFaceCovers == true || _appService.ActiveElevation.FramingSystem.HasPressurePlates == true;
                var framingProfile = _appService.ActiveElevation.FramingSystem.Profile;


                // Uses the same Create, Job and UserCatalog request as OnNavigatedTo, with no
                // entrance or part ids, so the dialog starts a new entrance.
                EditEntranceNavigationRequest request = new EditEntranceNavigationRequest(
                    _appService.Job.VendorId, ModificationMode.Create, ObjectScope.Job, VendorObjectCopySource.UserCatalog, null, null, null, null, null);
                // Checked before the dialog opens, so an invalid selection never shows the editor.
                if (SelectedRange.Length == 0 || SelectedRange[0] <= 0)
                {
                    throw new InvalidOperationException("Cannot add entrance to vendor without a valid panel.");
                }
                // The dialog returns the built Entrance, or something else on cancel. A cancel
                // returns through finally, which releases the busy flags.
                object result = WindowManager.ShowDialog("EditEntranceView", request);
                Entrance entrance = result as Entrance;
                if (entrance == null)
                {
                    return;
                }

                await AddEntranceAndReferencedPartsToJob(entrance);
                await ApplyEntranceCommandToActiveElevation(entrance);
                Reset();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
            finally
            {
                IsBusy = false;
                _isSaving = false;
            }
        }

        /// <summary>
        /// Removes all glasses in the range of the entrance that overlaps the entrance bottom to top
        /// </summary>
        public void RemoveGlassOverlappingWithEntrance(int startPanel, int endPanel, double entranceHeight)
        {
            ElevationWrapper elev = _appService.ActiveElevation;
            if (elev is null)
                return;

            // Rows are 1-based. Each horizontal below the door height adds one row that the
            // opening reaches. For example, two horizontals below the door height give row 3.
            int topmostRowIndexOfEntrance = 1;
            // Horizontals exactly at the door height are not counted, because the comparison is
            // strictly less than.
            topmostRowIndexOfEntrance += elev.ElevationCommands.OfType<HorizontalCommand>().Where(x => x.Y < entranceHeight).Count();
            List<GlassCommand> glassCommandsToRemoveabove = [];
            
            // Only include glass at rows that are below the opening's (otherwise accidental cut off)
            glassCommandsToRemoveabove.AddRange(elev.ElevationCommands.OfType<GlassCommand>().Where(x => x.ColumnIndex >= startPanel && x.ColumnIndex <= endPanel && x.RowIndex <= topmostRowIndexOfEntrance));
            // The matches are collected into a separate list first, so ElevationCommands is not
            // changed while it is being enumerated.
            foreach (GlassCommand glassCommand in glassCommandsToRemoveabove)
            {
                elev.ElevationCommands.Remove(glassCommand);
            }
        }

        private ICommand _updateSelectedDoorCommand;
        public ICommand UpdateSelectedDoorCommand => _updateSelectedDoorCommand ??= (_updateSelectedDoorCommand = new DelegateCommand(UpdateSelectedDoor));

        /// <summary>
        /// Copies the frame and leaf objects and ids from the picked job entrance into the edited
        /// Entrance, so SaveAction saves that configuration on the current selection. Without a
        /// pick it does nothing.
        /// </summary>
        private void UpdateSelectedDoor()
        {
            try
            {
                if (SelectedEntrance == null || SelectedEntrance.System == null)
                {
                    return;
                }
                Entrance.DoorLeaf1 = SelectedEntrance.System.DoorLeaf1;
                Entrance.DoorLeaf1Id = SelectedEntrance.System.DoorLeaf1Id;
                DoorLeafId = Entrance.DoorLeaf1?.Id;
                Entrance.DoorFrame = SelectedEntrance.System.DoorFrame;
                Entrance.DoorFrameId = SelectedEntrance.System.DoorFrameId;
                DoorFrameId = Entrance.DoorFrame.Id;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        private ICommand _openEntrancefromVendorCommand;
        /// <summary>
        /// Enabled only while panels are selected, and re-evaluated whenever ArePanelsSelected
        /// changes.
        /// </summary>
        public ICommand OpenEntranceFromVendorCommand => _openEntrancefromVendorCommand ??= (_openEntrancefromVendorCommand = new DelegateCommand(ChooseEntranceFromCatalog, PanelsSelected)
            .ObservesProperty(() => ArePanelsSelected));


        /// <summary>
        /// Async void like OpenNewEntrance. It checks the mark and the busy flags, opens the
        /// entrance list for the job's vendor and framing system, and adds the chosen entrance. A
        /// cancelled dialog changes nothing.
        /// </summary>
        private async void ChooseEntranceFromCatalog()
        {
            if (_isSaving || IsBusy) return;
            if (!ValidateDoorMarkIsUnique()) return;

            _isSaving = true;
            IsBusy = true;

            try
            {
                EntrancePickerShown = false;
                SelectedEntrance = null;

                // The list view reads its request from the "request" navigation parameter.
                NavigationParameters navParams = new()
                {
                    {
                        "request",
                        new EntrancesListViewRequest(_appService.Job.VendorId, true, null,_appService.ActiveElevation.FramingSystem)
                    }
                };
                object result = WindowManager.ShowDialog("EntrancesListView", navParams);
                FendeVio.Models.Entrance entrance = result as FendeVio.Models.Entrance;
                if (entrance != null)
                {
                    await AddEntranceFromVendor(entrance);
                    Reset();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
            finally
            {
                IsBusy = false;
                _isSaving = false;
            }
        }

        private bool PanelsSelected()
        {
            return ArePanelsSelected;
        }

        /// <summary>
        /// Writes the duplicate-mark message to AlertText and returns false. Both dialog routes
        /// call it before opening any window.
        /// </summary>
        private bool ValidateDoorMarkIsUnique()
        {
            if (EntranceMarkValidator.IsMarkInUse(_appService.Job, ActiveElevation, DoorMark))
            {
                AlertText = $"Door mark \"{DoorMark}\" is already used on this job. Each mark must be unique.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false at the first panel number that is 0 or greater than the elevation's panel
        /// count. An empty array returns true.
        /// </summary>
        private bool IsSelectedPanelsValid(int[] panelNumbers)
        {
            ElevationWrapper elevation = _appService.ActiveElevation;
            foreach (int panelNumber in panelNumbers)
            {
                if (panelNumber == 0)
                {
                    return false;
                }
                else if (panelNumber > elevation.NumberOfPanels)
                {
                    return false;
                }
            }
            return true;
        }

        private DelegateCommand _editDoorLeafCommand;
        public DelegateCommand EditDoorLeafCommand =>
            _editDoorLeafCommand ?? (_editDoorLeafCommand = new DelegateCommand(EditDoorLeafAction, HasSelectedDoorLeaf)
                .ObservesProperty(() => DoorLeafId)
                .ObservesProperty(() => Entrance));

        /// <summary>
        /// Opens the leaf editor on the current leaf and, when it returns a DoorLeaf, puts the
        /// edited leaf and its id on the entrance and on DoorLeafId. Any other result leaves the
        /// entrance unchanged.
        /// </summary>
        public void EditDoorLeafAction()
        {
            if (Entrance == null)
            {
                return;
            }
            if (Entrance.DoorLeaf1 == null)
            {
                return;
            }
            DoorLeaf doorLeaf = null;
            EditDoorLeafNavigationRequest request = new EditDoorLeafNavigationRequest(Vendor.Id, Entrance.DoorLeaf1);
            var response = WindowManager.ShowDialog("EditDoorLeafView", request);
            doorLeaf = response as DoorLeaf;
            if (doorLeaf == null)
            {
                return;
            }

            Entrance.DoorLeaf1 = doorLeaf;
            Entrance.DoorLeaf1Id = doorLeaf.Id;
            DoorLeafId = doorLeaf.Id;
        }

        /// <summary>
        /// Same flow for the frame. Writing DoorFrameId also re-evaluates the commands that observe
        /// it.
        /// </summary>
        private void EditDoorFrameAction()
        {
            if (Entrance == null)
            {
                return;
            }
            if (Entrance.DoorFrame == null)
            {
                return;
            }
            DoorFrame doorFrame = null;
            EditDoorFrameNavigationRequest request = new EditDoorFrameNavigationRequest(Vendor.Id, Entrance.DoorFrame);
            var response = WindowManager.ShowDialog("EditDoorFrameView", request);
            doorFrame = response as DoorFrame;
            if (doorFrame == null)
            {
                return;
            }

            Entrance.DoorFrame = doorFrame;
            Entrance.DoorFrameId = doorFrame.Id;
            DoorFrameId = doorFrame.Id;
        }

        /// <summary>
        /// Verticals keeps its old value when no metadata is available. Panels holds the MetaPanel
        /// data of drawn LinearPath entities only.
        /// </summary>
        private void GetVerticalsInformation(DrawingFinishedEventArgs args)
        {
            ElevationMetadata metadata = ElevationMetadata;
            if (metadata != null)
                Verticals = metadata.Verticals;

            IEnumerable<Entity> panelEnties = args.Entities
                .Where(x => x.EntityData is MetaPanel && x is LinearPath);

            Panels = panelEnties.Select(panelEntity => panelEntity.EntityData as MetaPanel).ToList();
        }

        /// <summary>
        /// Undoes what OnNavigatedTo hooked up: the quick tips, the selection event, the list
        /// handler, the drawing behaviors and the elevation-change subscription. It also sends the
        /// region back to the doors view. A failure is logged, and the steps after it are skipped.
        /// </summary>
        public override void Deactivate()
        {
            try
            {
                base.Deactivate();
                ToasterQuickTip.ClearMessages(new ToastNotifications.Lifetime.Clear.ClearAll());
                _selectionBehavior.SelectedEntitiesChanged -= SelectionBehavior_SelectedEntitiesChanged;
                this.JobEntrances.CollectionChanged -= UpdateEntranceSelectionMessage;

                drawingBehaviorsService.RemoveAll();

                // Esto es necesario cuando al cambiar de tab se desea regresar a la tab de entrances
                _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Unsubscribe(ActiveElevationChangedHandler);
                RegionManager.RequestNavigate("EntranceToolTabRegion", "DoorsToolTabView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Runs as async void, with all failures logged in the catch block. The order matters:
        /// handlers and the selection behavior are hooked first, and the vendor is then awaited
        /// before the entrance is built from it.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (_appService.ActiveElevation == null)
                {
                    throw new InvalidOperationException("Cannot navigate DoorsTooTabAddView while _appService.ActiveElevation is null.");
                }

                HintMessage = $"Left click to select/deselect the panel(s) to which you want to add a door.";
                // Paired with the removal in Deactivate, so navigating away and back does not
                // leave two handlers attached.
                this.JobEntrances.CollectionChanged += UpdateEntranceSelectionMessage;
                Activate();
                LoadEntrances();

                this.DoorMark = null;
                // A fresh behavior is built on the current active elevation each time, subscribed
                // to, and registered with the drawing service, which Deactivate clears with
                // RemoveAll.
                _selectionBehavior = new SelectEntrancePanelBehavior(_appService.ActiveElevation, false);
                _selectionBehavior.SelectedEntitiesChanged += SelectionBehavior_SelectedEntitiesChanged;
                drawingBehaviorsService.AddBehavior(_selectionBehavior);

                // A single-panel elevation is preselected, because panel 1 is the only possible
                // choice there.
                if (_appService.ActiveElevation.NumberOfPanels == 1)
                {
                    this.SelectedRange = [1];
                }

                // Delivered on the UI thread. Deactivate unsubscribes it.
                _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(ActiveElevationChangedHandler, ThreadOption.UIThread);

                // This request is always Add/Job/Vendor with no entrance id, so the blank
                // new-entrance branch below is the one taken here.
                var request =
                   new EditEntranceNavigationRequest(_appService.Job.VendorId, ModificationMode.Create, ObjectScope.Job, VendorObjectCopySource.UserCatalog, null, null, null, null, null);
                // Vendor is awaited here and is needed later by Reset, SaveAction and every picker
                // request.
                Vendor = await apiClient.Vendors.GetByIdAsync(request.VendorId);
                Scope = request.Scope;
                Mode = request.Mode;
                IsPredefinedSystem = request.IsPredefined;
                NavigationRequest = request;

                Entrance theEntrance = new Entrance();
                if (request.Mode == ModificationMode.Create)
                {
                    if (request.EntranceId != null)
                    {
                        if (request.CopySource == VendorObjectCopySource.PredefinedCatalog)
                        {
                            if (Vendor.ParentId == null)
                            {
                                throw new InvalidOperationException("Copying from a predefined source, but the ParentId of the given vendor is null.");
                            }
                            // Predefined parts are fetched with the vendor's ParentId, which is
                            // why a null ParentId throws above.
                            theEntrance = await apiClient.Entrances.GetPredefinedAsync(request.EntranceId);
                            theEntrance.DoorFrameId = theEntrance.DoorFrameId;
                            DoorFrame doorFrame = await apiClient.DoorFrames.GetPredefinedAsync(request.DoorFrameId, Vendor.ParentId);
                            theEntrance.DoorFrame = doorFrame;
                            this.DoorFrameId = theEntrance.DoorFrameId;
                            if (theEntrance.DoorLeaf1Id != null)
                            {
                                DoorLeaf doorLeaf = await apiClient.DoorLeaves.GetPredefinedAsync(theEntrance.DoorLeaf1Id, Vendor.ParentId);
                                theEntrance.DoorLeaf1 = doorLeaf;
                                this.DoorLeafId = theEntrance.DoorLeaf1Id;
                            }
                            Entrance = new EntranceDataRow(theEntrance);
                            Entrance.Validate();
                        }
                        else
                        {
                            theEntrance = await apiClient.Entrances.GetAsync(request.EntranceId);
                            theEntrance.DoorFrameId = theEntrance.DoorFrameId;
                            // User parts are fetched with the vendor id. The entrance and leaf are
                            // validated once the row is built.
                            DoorFrame doorFrame = await apiClient.DoorFrames.GetByIdAsync(request.DoorFrameId, Vendor.Id);
                            theEntrance.DoorFrame = doorFrame;
                            this.DoorFrameId = theEntrance.DoorFrameId;
                            if (theEntrance.DoorLeaf1Id != null)
                            {
                                DoorLeaf doorLeaf = await apiClient.DoorLeaves.GetByIdAsync(theEntrance.DoorLeaf1Id, theEntrance.VendorId);
                                theEntrance.DoorLeaf1 = doorLeaf;
                                this.DoorLeafId = theEntrance.DoorLeaf1Id;
                            }
                            Entrance = new EntranceDataRow(theEntrance);
                            Entrance.Validate();
                        }
                    }
                    else
                    {
                        Entrance = new EntranceDataRow(new Entrance()
                        {
                            Id = ObjectId.GenerateNewId().ToString(),
                            VendorId = Vendor.Id
                        });

                        if (_appService.ActiveElevation == null || _appService.Job == null)
                        {
                            Entrance.Description = "New Entrance";
                        }
                        else
                        {
                            // The description prefix is the elevation name followed by a dash. A
                            // numeric suffix that is unused among the job's entrances is appended
                            // below.
                            Entrance.Description = "Entrance " + _appService.ActiveElevation.Name + "-";

                            int index = 1;
                            bool isValidDescription = true;
                            // The loop advances the index until "Entrance <elevation>-<n>" matches
                            // no existing job entrance. For example, with -1 and -2 already taken,
                            // the result is -3.
                            while (isValidDescription)
                            {
                                isValidDescription = false;
                                foreach (Entrance jobEntrance in _appService.Job.Entrances)
                                {
                                    if (jobEntrance.Description == Entrance.Description + index.ToString())
                                    {
                                        isValidDescription = true;
                                    }
                                }

                                if (isValidDescription)
                                {
                                    index++;
                                }
                            }
                            Entrance.Description = Entrance.Description + index.ToString();
                        }
                    }
                }
                else if (request.Scope == ObjectScope.Catalog)
                {
                    // Catalog scope loads an existing entrance and its parts. IsPredefinedSystem
                    // chooses the endpoint for each one, and a null value is treated as false.
                    theEntrance = IsPredefinedSystem.GetValueOrDefault() ? await apiClient.Entrances.GetPredefinedAsync(request.EntranceId) : await apiClient.Entrances.GetAsync(request.EntranceId);
                    DoorFrame doorFrame = IsPredefinedSystem.GetValueOrDefault() ? await apiClient.DoorFrames.GetPredefinedAsync(request.DoorFrameId, theEntrance.VendorId) : await apiClient.DoorFrames.GetByIdAsync(request.DoorFrameId, theEntrance.VendorId);
                    theEntrance.DoorFrame = doorFrame;

                    if (theEntrance.DoorLeaf1Id != null)
                    {
                        DoorLeaf doorLeaf = IsPredefinedSystem.GetValueOrDefault() ? await apiClient.DoorLeaves.GetPredefinedAsync(theEntrance.DoorLeaf1Id, theEntrance.VendorId) : await apiClient.DoorLeaves.GetByIdAsync(theEntrance.DoorLeaf1Id, theEntrance.VendorId);
                        theEntrance.DoorLeaf1 = doorLeaf;
                        DoorLeafId = theEntrance.DoorLeaf1Id;
                    }

                    DoorFrameId = theEntrance.DoorFrameId;

                    Entrance = new EntranceDataRow(theEntrance);
                    Entrance.Validate();
                }
                else
                {
                    // Any other pair of mode and scope is rejected, and the catch block logs it.
                    throw new NotSupportedException("Editing an entrance in job scope is not supported.");
                }
                // Raised once so the Save button reflects the newly built entrance before any
                // property changes.
                SaveCommand.RaiseCanExecuteChanged();
                // A handler is added each time the view is navigated to and is not removed in
                // Deactivate. It keeps SaveCommand's can-execute state in step with the entrance's
                // HasErrors property.
                this.Entrance.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Entrance.HasErrors))
                    {
                        SaveCommand.RaiseCanExecuteChanged();
                    }
                };
                // Awaited last, so the quick tip only appears once the entrance has been set up.
                await FetchQuickTip();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Does nothing when the user has turned this tip off. It looks the tip up by its exact
        /// title, and any failure is only logged, so it never blocks navigation.
        /// </summary>
        private async Task FetchQuickTip()
        {
            if (!_userSettingsService.RoamingUserSettings.QuickTipSettings.ShowEntrancesCanSpanPanelsTip)
                return;
            try
            {
                var quickTips = await apiClient.QuickTips.GetAllAsync();
                var quickTip = quickTips.FirstOrDefault(i => i.Title == "How to create transom splits");
                if (quickTip != null)
                {
                    // The setting name and the settings service are passed along with the tip to
                    // the quick-tip toaster.
                    ToasterQuickTip.ShowCustomMessage(quickTip, nameof(_userSettingsService.RoamingUserSettings.QuickTipSettings.ShowEntrancesCanSpanPanelsTip), _userSettingsService);
                }
            }
            catch (Exception ex)
            {
                this._errorLogger.Log(ex);
            }
        }

        /// <summary>
        /// Forwards every drawing selection change into OnSelectedPanelsChanged.
        /// </summary>
        private void SelectionBehavior_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            OnSelectedPanelsChanged();
        }

        private bool _selectionChangedNotificationsAreSuspended = false;
        /// <summary>
        /// As much as possible do not change the selection from here, even if a selection change might be appropriate or
        /// expected. This should be a only a response to changes in the selection in the drawing.
        /// </summary>
        private void OnSelectedPanelsChanged()
        {
            // This guard also suppresses re-entry caused by the SelectedRange setter, which calls
            // SelectPanels on the behavior.
            if (_selectionChangedNotificationsAreSuspended)
                return;
            else
                _selectionChangedNotificationsAreSuspended = true;

            try
            {
                MetaPanel a = _selectionBehavior.SelectedPanel;
                MetaPanel b = _selectionBehavior.SecondSelectedPanel;
                // No selection in the drawing clears the range to empty.
                if (a == null && _selectionBehavior.SecondSelectedPanel == null)
                {
                    SelectedRange = [];
                    return;
                }

                // Handle punch openings
                if (a == null)
                {
                    // With only one of the two selected panels present, the range becomes that
                    // single panel.
                    SelectedRange = [b.Number]; // The Setter should call SelectPanels()
                    return;
                }
                if (b == null)
                {
                    SelectedRange = [a.Number]; // The Setter should call SelectPanels()
                    return;
                }

                // The two panels are ordered so that SelectedRange always runs from lower to
                // higher. Range math elsewhere relies on SelectedRange[0] being the start.
                SelectedRange = a.Number < b.Number ? [a.Number, b.Number] : [b.Number, a.Number]; // The Setter should call SelectPanels()
            }
        finally
{
    _selectionChangedNotificationsAreSuspended = false;
}
}

/// <summary>
/// Any change of the active elevation navigates the region back to the doors view, which takes the
/// user out of this add tab.
/// </summary>
private void ActiveElevationChangedHandler(ElevationWrapper obj)
{
    RegionManager.RequestNavigate("EntranceToolTabRegion", "DoorsToolTabView");
}


public void CancelSelection()
{
    // The alert is always cleared, but Reset runs only while the tool is active.
    AlertText = "";
    if (IsActive)
    {
        Reset();
    }
}

/// <summary>
/// Rebuilds the job entrance list from the job data cache. Each item carries every EntranceCommand
/// in every job elevation whose EntranceId matches, so an entrance used on two elevations lists
/// both references. Without a cache the list is left empty.
/// </summary>
private void LoadEntrances()
{
    // Clearing first stops repeated calls from adding the same entrances again, and it also raises
    // the CollectionChanged event that updates the selection message.
    JobEntrances.Clear();
    if (_appService.JobDataCache == null)
    {
        return;
    }

    // Reads the framing system from the elevation metadata, which must be available here.
    FramingSystem? framingSystem = this.ElevationMetadata.FramingSystem;
    bool pressurePlates = false;
    // When the framing system has pressure plates, only subframe entrances are listed.
    if (framingSystem != null && framingSystem.HasPressurePlates == true)
    {
        pressurePlates = true;
    }

    foreach (var entranceDefinition in _appService.JobDataCache.Entrances)
    {
        // Pressure-plate or filtered systems skip every entrance whose frame is not a subframe.
        if (pressurePlates && entranceDefinition.DoorFrame.FrameType != DoorFrameType.Subframe)
        {
            continue;
        }

        List<ElevationEntranceReference> usages = new();
        foreach (var elevation in _appService.Job.Elevations)
        {
            var references = elevation.Commands.OfType<EntranceCommand>()
                .Where(cmd => cmd.EntranceId == entranceDefinition.Id)
                .Select(cmd => new ElevationEntranceReference(elevation, cmd))
                .ToList();
            if (references.Any())
            {
                usages.AddRange(references);
            }
        }

        JobEntrances.Add(new JobEntranceListItem(entranceDefinition, usages));
    }

    // Raised by hand because JobHasEntrances is computed from the list count.
    RaisePropertyChanged(nameof(JobHasEntrances));
}

/// <summary>
/// Disables the Cancel button while an async action started through the base class is running.
/// </summary>
public override void DisableControlsOnAsyncActionExecute()
{
    IsEnabledCancelCommand = false;
}

/// <summary>
/// Enables the Cancel button again once that async action has finished.
/// </summary>
public override void EnableControlsAfterAsyncActionExecute()
{
    IsEnabledCancelCommand = true;
}
    }
}
