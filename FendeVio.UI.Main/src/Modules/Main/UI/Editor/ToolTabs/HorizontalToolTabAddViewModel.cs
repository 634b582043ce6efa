/*
 * Drives the editor tool tab that adds horizontal framing members to the active elevation, or
 * edits an existing one. Navigation either loads an existing command's wrapper for editing or
 * builds a fresh wrapper around a new horizontal command. The user picks panels in the drawing
 * through a panel-selection behavior, which feeds the shared SelectedPanels collection, and picks
 * an assembly, a command kind and a point of origin. When the add command runs, the chosen origin
 * and offset are turned into an absolute Y, existing lite and merge row indexes are shifted, and
 * the new command is added to the elevation. The elevation is then reprocessed and the job is
 * saved through the API. Activate and Deactivate pair up the event subscriptions, so Deactivate is
 * expected after each Activate.
 */
using DryIoc;
using FluentValidation;
using FluentValidation.Results;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Properties;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class HorizontalToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        readonly IMessageDialog _messageDialog;
        readonly IDrawingBehaviorsService _drawingBehaviorService;
        readonly IApiClient _apiClient;
        readonly IErrorLogger _errorLogger;
        /// <summary>
        /// These display strings are also the comparison keys used by AddHorizontal and the values
        /// written to local settings, so changing their text changes how saved settings are read
        /// back.
        /// </summary>
        private const string ORIGIN_BOTTOM_OF_FRAME = "from the bottom of the elevation";
        private const string ORIGIN_TOP_MOST_HORIZONTAL = "above the highest horizontal";
        private const string ORIGIN_TOP_OF_FRAME = "from the top of the elevation";

        private bool _editMode;
        private FramingSystemAssembly _selectedAssembly;
        private string _pointOfOrigin;
        /// <summary>
        /// Set only while RestorePointOfOrigin runs, so the PointOfOrigin setter does not write a
        /// restored value straight back to local settings.
        /// </summary>
        private bool _restoringPointOfOrigin;
        private HorizontalPositionWrapper _positionWrapper;
        bool _allIsChecked;
        bool _noneIsChecked;
        bool _oddIsChecked;
        bool _evenIsChecked;
        private string _selectedCommandName;
        private bool _isValidContinuous;
        private Vendor _vendor;
        private ObservableCollection<FramingSystemAssembly> _horizontalAssemblies = new ObservableCollection<FramingSystemAssembly>();
        private bool _saveButtonIsEnabled = true;
        private bool _cancelButtonIsEnabled = true;
        private DelegateCommand _addHorizontalCommand;
        private PanelSelectionBehavior _panelSelectionBehavior;
        private DelegateCommand _showCommandListCommand;

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        public bool EditMode
        {
            get { return _editMode; }
            set { SetProperty(ref _editMode, value); }
        }

        public FramingSystemAssembly SelectedAssembly
        {
            get
            {
                return _selectedAssembly;
            }
            set
            {
                // Besides storing the value, pushes the new assembly's Id into the wrapper; a null
                // value leaves the wrapper's AssemblyId untouched.
                SetProperty(ref _selectedAssembly, value);

                if (HorizontalWrapper != null && value != null)
                {
                    HorizontalWrapper.AssemblyId = value.Id;
                }
                AddHorizontalCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<FramingSystemAssembly> HorizontalAssemblies
        {
            get { return _horizontalAssemblies; }
            set { SetProperty(ref _horizontalAssemblies, value); }
        }

        public string PointOfOrigin
        {
            get
            {
                return _pointOfOrigin;
            }
            set
            {
                // SetProperty returns false when the value is unchanged, so repeated assignments
                // skip the wrapper update and the settings write.
                if (!SetProperty(ref _pointOfOrigin, value))
                {
                    return;
                }

                AddHorizontalCommand.RaiseCanExecuteChanged();

                if (HorizontalWrapper != null && value != null)
                {
                    HorizontalWrapper.PointOfOrigin = value;
                }

                // Persists the user's choice only for new horizontals: restores and edit-mode
                // assignments, such as the forced bottom origin in OnNavigatedTo, are not saved.
                if (!_restoringPointOfOrigin && !EditMode && value != null)
                {
                    _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.HorizontalPointOfOrigin,
                        value);
                }
            }
        }

        /// <summary>
        /// The order matters: index 0 is the default, OnNavigatedTo picks entries by index 1 and 2,
        /// and IsContinuous and SelectedCommandName compare against these exact strings.
        /// </summary>
        public IEnumerable<string> CommandNames { get; set; } = new string[]
            { "Horizontal", "Continuous Horizontal", "Equally-Spaced Horizontals" };

        public IEnumerable<string> PointsOfOrigin
        {
            get
            {
                return new[] {
                    ORIGIN_TOP_MOST_HORIZONTAL,
                    ORIGIN_TOP_OF_FRAME,
                    ORIGIN_BOTTOM_OF_FRAME,
                };
            }
        }

        public HorizontalPositionWrapper HorizontalWrapper
        {
            get { return _positionWrapper; }
            set
            {
                // Detaches the old wrapper before swapping, so a replaced wrapper no longer
                // triggers re-evaluation of the add command.
                if (_positionWrapper != null)
                {
                    _positionWrapper.PropertyChanged -= Horizontal_PropertyChanged;
                }
                SetProperty(ref _positionWrapper, value);

                if (_positionWrapper != null)
                {
                    _positionWrapper.PropertyChanged += Horizontal_PropertyChanged;
                }
            }
        }

        public bool SaveButtonIsEnabled
        {
            get { return _saveButtonIsEnabled; }
            set { SetProperty(ref _saveButtonIsEnabled, value); }
        }

        public bool CancelButtonIsEnabled
        {
            get { return _cancelButtonIsEnabled; }
            set { SetProperty(ref _cancelButtonIsEnabled, value); }
        }

        /// <summary>
        /// Each of these four selection shortcuts acts only when set to true; setting one to false
        /// leaves SelectedPanels as it is.
        /// </summary>
        public bool AllIsChecked
        {
            get
            {
                return this._allIsChecked;
            }
            set
            {
                SetProperty(ref _allIsChecked, value);
                if (value)
                {
                    SelectedPanels.Clear();
                    if (ElevationMetadata != null)
                    {
                        SelectedPanels.AddRange(ElevationMetadata.Panels.Select(p => p.Number));
                    }
                }
            }
        }

        public bool NoneIsChecked
        {
            get
            {
                return this._noneIsChecked;
            }
            set
            {
                SetProperty(ref _noneIsChecked, value);
                if (value)
                {
                    SelectedPanels.Clear();
                }
            }
        }

        public bool OddIsChecked
        {
            get
            {
                return this._oddIsChecked;
            }
            set
            {
                SetProperty(ref _oddIsChecked, value);
                if (value)
                {
                    SelectedPanels.Clear();
                    if (ElevationMetadata != null)
                    {
                        // Keeps panel numbers whose remainder by 2 is 1, so panels 1, 2, 3 and 4
                        // give 1 and 3, while EvenIsChecked would give 2 and 4.
                        SelectedPanels.AddRange(ElevationMetadata.Panels.Select(p => p.Number).Where(p => p % 2 == 1));
                    }
                }
            }
        }

        public bool EvenIsChecked
        {
            get
            {
                return this._evenIsChecked;
            }
            set
            {
                SetProperty(ref _evenIsChecked, value);
                if (value)
                {
                    SelectedPanels.Clear();
                    if (ElevationMetadata != null)
                    {
                        SelectedPanels.AddRange(ElevationMetadata.Panels.Select(p => p.Number).Where(p =>p % 2 == 0));
                    }
                }
            }
        }

        public string SelectedCommandName
        {
            get { return _selectedCommandName; }
            set
            {
                SetProperty(ref _selectedCommandName, value);
                // IsContinuous is derived from the command name, so it must be re-raised here for
                // bindings to update.
                RaisePropertyChanged(nameof(IsContinuous));
                if (HorizontalWrapper != null)
                {
                    // Only the "Equally-Spaced Horizontals" name sets the flag; both other names
                    // clear it. If the wrapper is null the flag is not set, which is why
                    // OnNavigatedTo assigns the name after creating the wrapper.
                    HorizontalWrapper.IsEqualHorizontal = _selectedCommandName == "Equally-Spaced Horizontals";
                }
            }
        }

        public bool IsValidContinuous
        {
            get { return _isValidContinuous; }
            set { SetProperty(ref _isValidContinuous, value); }
        }

        public Vendor Vendor
        {
            get { return _vendor; }
            set { SetProperty(ref _vendor, value); }
        }

        public HorizontalToolTabAddViewModel(IAppService appService, 
            IEventAggregator eventAggregator, 
            IMessageDialog messageDialog,
            IDrawingBehaviorsService drawingBehaviorService,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _messageDialog = messageDialog;
            _drawingBehaviorService = drawingBehaviorService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            // Keeps IsValidContinuous and the add command's enabled state in step with the panel
            // selection.
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
            RemovePanelCommand = new DelegateCommand<int?>(RemovePanel);
        }

        #region Event Crap
        private ObservableCollection<int> _selectedPanels = new ObservableCollection<int>();
        public ObservableCollection<int> SelectedPanels
        {
            get { return _selectedPanels; }
            set { SetProperty(ref _selectedPanels, value); }
        }

        public bool IsContinuous
        {
            get { return SelectedCommandName == "Continuous Horizontal"; }
        }

        /// <summary>
        /// Undoes what Activate set up: drawing behaviors, the framing system subscription, and the
        /// selection, wrapper and collection handlers.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            _drawingBehaviorService.RemoveAll();
            _eventAggregator
                .GetEvent<JobFramingSystemChangedEvent>()
                .Unsubscribe(OnFramingSystemUpdated);

            if (_panelSelectionBehavior != null)
            {
                _panelSelectionBehavior.SelectedEntitiesChanged -= PanelSelectionBehavior_SelectedEntitiesChanged;
            }
            if (HorizontalWrapper != null)
            {
                HorizontalWrapper.PropertyChanged -= Horizontal_PropertyChanged;
            }

            SelectedPanels.CollectionChanged -= OnSelectedPanelChanged;
        }

        /// <summary>
        /// Runs as async void, so code after the vendor fetch resumes later; a failed fetch is
        /// logged and leaves Vendor unchanged while the rest of activation still runs.
        /// </summary>
        public override async void Activate()
        {
            HintMessage = "Left click to select/deselect the panels to which you want to add a horizontal.";
            base.Activate();

            // Resets the command kind to the first entry on every activation; navigation may
            // replace it afterwards.
            SelectedCommandName = CommandNames.First();

            RestorePointOfOrigin();

            if (HorizontalWrapper != null)
            {
                HorizontalWrapper.PropertyChanged += Horizontal_PropertyChanged;
            }

            if (_appService.Job != null)
            {
                if (_appService.Job.Vendor == null)
                {
                    try
                    {
                        Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                        // Caches the fetched vendor on the job so later activations take the else
                        // branch and skip the API call.
                        _appService.Job.Vendor = Vendor;
                    }
                    catch (Exception e)
                    {
                        _errorLogger.Catch(e, true);
                    }
                }
                else
                {
                    Vendor = _appService.Job.Vendor;
                }
            }

            if (ActiveElevation != null)
            {
                UpdateAssemblyList(ActiveElevation.FramingSystem);
                // Keeps a selection that UpdateAssemblyList preserved and otherwise falls back to
                // the first listed assembly, which is null when the list is empty.
                SelectedAssembly = SelectedAssembly ?? HorizontalAssemblies.FirstOrDefault();
                LoadBehavior();
            }

            // Re-attached here because Deactivate detaches it.
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
            _eventAggregator
                .GetEvent<JobFramingSystemChangedEvent>()
                .Subscribe(OnFramingSystemUpdated, ThreadOption.UIThread);
        }

        /// <summary>
        /// Replaces any drawing behaviors with one new panel-selection behavior whose selection
        /// changes flow into SelectedPanels. Without elevation metadata there are no panels to
        /// select, so it returns to the command list instead.
        /// </summary>
        public void LoadBehavior()
        {
            _drawingBehaviorService.RemoveAll();
            if (ElevationMetadata == null)
            {
                NavigateBackToCommandsView();
                return;
            }
            _panelSelectionBehavior = new PanelSelectionBehavior();
            _panelSelectionBehavior.SelectedEntitiesChanged += PanelSelectionBehavior_SelectedEntitiesChanged;
            _drawingBehaviorService.AddBehavior(_panelSelectionBehavior); // Instantiating the behavior will cause the panels to be selectable, so this line is the way you enable this feature.
        }

        /// <summary>
        /// While editing, a change of elevation abandons the edit and returns to the command list.
        /// Otherwise it rebuilds the assembly list and the behavior, then selects every panel of
        /// the new elevation.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            if (EditMode)
            {
                NavigateBackToCommandsView();
                return;
            }
            base.OnActiveElevationChanged(elevationWrapper);
            UpdateAssemblyList(ActiveElevation?.FramingSystem);
            LoadBehavior();
            _panelSelectionBehavior?.SelectAll();
        }
        #endregion

        /// <summary>
        /// A "request" parameter of type EditHorizontalCommandRequest switches to edit mode using
        /// that request's wrapper; any other navigation creates a new horizontal. Failures are
        /// logged rather than rethrown.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                var request = navigationContext.Parameters["request"];

                if (request != null)
                {
                    var cast = request as EditHorizontalCommandRequest;
                    if (cast != null)
                    {
                        HorizontalWrapper = cast.Wrapper;

                        if (_panelSelectionBehavior != null)
                        {
                            SelectedPanels.Clear();
                            // Passes the edited command's panels to the selection behavior; a null
                            // Panels list is passed through as null.
                            _panelSelectionBehavior.SelectPanels(HorizontalWrapper.Panels?.ToList());
                        }

                        if (HorizontalWrapper.Model is SpacedHorizontalCommand)
                        {
                            HorizontalWrapper.IsEqualHorizontal = true;
                            // A spaced command maps to "Equally-Spaced Horizontals", a continuous
                            // horizontal command to "Continuous Horizontal", and any other command
                            // keeps the name Activate set.
                            SelectedCommandName = CommandNames.ElementAt(2);

                        }
                        else if (HorizontalWrapper.Model is HorizontalCommand hCommand && hCommand.IsContinuous)
                        {
                            SelectedCommandName = CommandNames.ElementAt(1);
                        }

                        // Set before PointOfOrigin below, so the setter sees edit mode and does
                        // not persist the forced origin.
                        EditMode = true;
                        // Matches by Id because HorizontalAssemblies holds deep copies, not the
                        // framing system's own instances. If none match, the current selection
                        // stays.
                        foreach (var assembly in HorizontalAssemblies)
                        {
                            if (assembly.Id == (HorizontalWrapper.AssemblyId))
                            {
                                SelectedAssembly = assembly;
                            }
                        }
                        PointOfOrigin = ORIGIN_BOTTOM_OF_FRAME;
                        return;
                    }
                }

                int locationInBox = 0;

                RestorePointOfOrigin();

                // The wrapper is given the live SelectedPanels collection, the restored origin
                // (bottom of the elevation if none) and a copy of the assembly list, with the
                // location inside the box starting at 0.
                HorizontalWrapper = new HorizontalPositionWrapper(
                    new HorizontalCommand(), 
                    null, 
                    locationInBox, 
                    PointOfOrigin ?? ORIGIN_BOTTOM_OF_FRAME, 
                    SelectedPanels, 
                    ElevationMetadata, 
                    SelectedAssembly?.Id, 
                    HorizontalAssemblies.ToList());

                string commandName = navigationContext.Parameters.GetValue<string>("commandName");
                // An empty or missing "commandName" parameter falls back to the first command
                // name. This assignment comes after the wrapper exists so the equal-spacing flag
                // reaches it.
                SelectedCommandName = string.IsNullOrEmpty(commandName)
                    ? this.CommandNames.First()
                    : commandName;

                EditMode = false;

                if (_panelSelectionBehavior != null)
                {
                    // A new horizontal starts with every panel selected.
                    _panelSelectionBehavior.SelectAll();
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        /// <summary>
        /// Loads the saved origin, defaulting to the bottom of the elevation. A stored value that
        /// is not one of the three PointsOfOrigin strings, including null, also resolves to the
        /// bottom. The finally block clears the flag even if the setter throws.
        /// </summary>
        private void RestorePointOfOrigin()
        {
            string restoredOrigin = _localUserSettingsService
                .LoadLocalSetting(LocalSettingConstants.HorizontalPointOfOrigin, ORIGIN_BOTTOM_OF_FRAME)
                ?.ToString();

            string resolvedOrigin = PointsOfOrigin.Contains(restoredOrigin)
                ? restoredOrigin
                : ORIGIN_BOTTOM_OF_FRAME;

            _restoringPointOfOrigin = true;
            try
            {
                PointOfOrigin = resolvedOrigin;
            }
            finally
            {
                _restoringPointOfOrigin = false;
            }
        }

        /// <summary>
        /// Only a change of the wrapper's HasErrors re-queries the add command; other wrapper
        /// property changes are ignored here.
        /// </summary>
        private void Horizontal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasErrors")
            {
                AddHorizontalCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Created once on first access. ObservesProperty makes Prism re-query CanAddHorizontal
        /// whenever these properties raise change notifications.
        /// </summary>
        public DelegateCommand AddHorizontalCommand =>
            _addHorizontalCommand ?? (_addHorizontalCommand = new DelegateCommand(AddHorizontal, CanAddHorizontal)
                .ObservesProperty(() => ElevationMetadata)
                .ObservesProperty(() => HorizontalWrapper)
                .ObservesProperty(() => SelectedAssembly));

        /// <summary>
        /// Enables the command in two modes. A single or continuous horizontal needs a Position
        /// above 0 (zero is rejected) and at least one selected panel. Equally-spaced horizontals
        /// need a count above 0, at least one panel, and no wrapper error.
        /// </summary>
        private bool CanAddHorizontal()
        {
            if (ElevationMetadata == null)
            {
                return false;
            }

            if (HorizontalWrapper == null)
            {
                return false;
            }

            if (SelectedAssembly == null)
            {
                return false;
            }

            if (!HorizontalWrapper.IsEqualHorizontal &&
                HorizontalWrapper.Position > 0 &&
                SelectedPanels.Count() > 0 &&
                PointsOfOrigin != null )
            {
                return true;
            }

            if (HorizontalWrapper.IsEqualHorizontal &&
                HorizontalWrapper.NumberOfEqualHorizontals > 0 && 
                SelectedAssembly != null &&
                SelectedPanels.Count() > 0 &&
                HorizontalWrapper.Error == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs as async void from the command. Every failure, including the guard exceptions
        /// below, is sent to the error logger instead of reaching the caller.
        /// </summary>
        private async void AddHorizontal()
        {
            try
            {
                if (ElevationMetadata == null)
                {
                    throw new InvalidOperationException("Cannot add the horizontal. The current elevation's metadata is null.");
                }
                if (HorizontalWrapper == null)
                {
                    throw new InvalidOperationException("Cannot add the horizontal. The HorizontalPositionWrapper is null.");
                }
                if (SelectedAssembly == null)
                {
                    throw new InvalidOperationException("Cannot add the horizontal. The SelectedAssembly is null.");
                }
                if (ActiveElevation == null)
                {
                    throw new InvalidOperationException("Cannot add the horizontal. The active elevation is null.");
                }

                // Metadata panels whose numbers are selected; only the origin calculation below
                // uses this list.
                List<MetaPanel> panels = ElevationMetadata.Panels.Where(mp => SelectedPanels.Contains(mp.Number))
                    .ToList();

                // Editing only writes the wrapper back to its existing command and saves, with no
                // new command or index shifting, then leaves the tab.
                if (EditMode)
                {
                    await ExecuteAsyncAction(SaveHorizontalAsync);
                    NavigateBackToCommandsView();
                    return;
                }

                if (!HorizontalWrapper.IsEqualHorizontal)
                {
                    // The absolute Y is the origin's reference Y plus the entered Position. For
                    // example, Position 10 over a top-most horizontal at Y 50 with profile 2 gives
                    // 62.
                    double continuousHorizontalOffset = HorizontalWrapper.Position;
                    double globalMIY = 0;
                    if (PointOfOrigin == ORIGIN_TOP_MOST_HORIZONTAL)
                    {
                        foreach (var panel in panels)
                        {
                            // Panels with fewer than two horizontals, or whose second-to-last
                            // horizontal is a sill, do not add to the reference height.
                            if (panel.Horizontals.Count < 2 || panel.Horizontals[panel.Horizontals.Count - 2].Assembly.Type == AssemblyType.Sill)
                            { // We don't want to consider top or bottom tracks.
                                continue;
                            }

                            MetaHorizontal horizontal = panel.Horizontals[panel.Horizontals.Count - 2]; // MaxY is at the beginning of the list, we want the middle.

                            globalMIY = Math.Max(horizontal.Y + horizontal.Profile, globalMIY);
                        }
                    }
                    else if (PointOfOrigin == ORIGIN_BOTTOM_OF_FRAME)
                    {
                        // globalMIY starts at 0 and Math.Min keeps it at or below 0, so panels
                        // whose Y is positive leave the reference at 0.
                        foreach (var panel in panels)
                        {
                            globalMIY = Math.Min(panel.Y, globalMIY);
                        }
                    }
                    else if (PointOfOrigin == ORIGIN_TOP_OF_FRAME)
                    {
                        foreach (var panel in panels)
                        {
                            globalMIY = Math.Max(panel.TopY, globalMIY);
                        }

                        // From the top, the offset is measured downward: a highest TopY of 100
                        // with Position 10 gives Y 90.
                        continuousHorizontalOffset *= -1;
                    }

                    double horizontalPosition = globalMIY + continuousHorizontalOffset;
                    // Passes the live SelectedPanels collection; AddHorizontalToElevation decides
                    // whether to copy it into the command.
                    AddHorizontalToElevation(SelectedPanels, horizontalPosition, ActiveElevation, SelectedAssembly, ElevationMetadata);
                }
                else
                {
                    var commands = ActiveElevation.ElevationCommands;
                    // Equally-spaced horizontals carry only a count and panel list, so no Y is
                    // computed and no lite or merge indexes are shifted on this path.
                    commands.Add(new SpacedHorizontalCommand
                    {
                        AssemblyId = SelectedAssembly.Id,
                        Count = HorizontalWrapper.NumberOfEqualHorizontals,
                        Panels = SelectedPanels.ToList(), // Don't pass the observable collection reference or it'll be bound.
                        HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                        IsContinuous = false,
                    });

                    ActiveElevation.UpdateModel();
                }

                // ExecuteAsyncAction comes from the base class; this class's overrides of
                // DisableControlsOnAsyncActionExecute and EnableControlsAfterAsyncActionExecute
                // toggle the save and cancel buttons.
                await ExecuteAsyncAction(SaveHorizontalAsync);

                // This is a hack to trace changes in the drawings to the model
                HorizontalWrapper.Model.IsNotInDrawing = true;
                // Position is cleared between the two flag assignments. The top-most origin keeps
                // its value, so the next horizontal can reuse the same offset above the new
                // highest member.
                if (PointOfOrigin != ORIGIN_TOP_MOST_HORIZONTAL)
                {
                    HorizontalWrapper.Position = 0;
                }
                HorizontalWrapper.Model.IsNotInDrawing = false;
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        /// <summary>
        /// The order matters: the wrapper's panel list and model are updated and the elevation
        /// marked dirty before it is reprocessed, and the job is patched only after processing
        /// finishes.
        /// </summary>
        private async Task SaveHorizontalAsync()
        {
            HorizontalWrapper.Panels = SelectedPanels.ToList();
            HorizontalWrapper.SaveToModel();
            ActiveElevation.Model.IsDirty = true;
            await _appService.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }

        /// <summary>
        /// Shifts lite and merge row indexes before adding the command, using the metadata from
        /// before the new horizontal exists, then rebuilds the wrapper's model.
        /// </summary>
        private void AddHorizontalToElevation(ObservableCollection<int> panels,
            double horizontalPosition,
            ElevationWrapper elevationWrapper,
            FramingSystemAssembly SelectedAssembly,
            ElevationMetadata elevationMetadata)
        {
            ShiftLiteIndex(horizontalPosition, elevationMetadata, elevationWrapper);
            ShiftMergeIndex(horizontalPosition, elevationMetadata, elevationWrapper);

            var commands = elevationWrapper.ElevationCommands;
            commands.Add(new HorizontalCommand
            {
                AssemblyId = SelectedAssembly.Id,
                Panels = panels.Count < elevationMetadata.Panels.Count() ? panels.OrderBy(x => x).ToList() : null, // Leave this off if we're horizontalizing all of the panels.
                Y = horizontalPosition,
                HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                IsContinuous = this.IsContinuous,
                ContinuousHorizontalInterruptsLeftJamb = HorizontalWrapper?.ContinuousHorizontalInterruptsLeftJambs,
                ContinuousHorizontalInterruptsRightJamb = HorizontalWrapper?.ContinuousHorizontalInterruptsRightJambs,
                Version = 1,
            });

            elevationWrapper.UpdateModel();
        }

        /// <summary>
        /// Each glass command owning lites whose first lite sits at or above the new horizontal's Y
        /// has its row moved up by one. Each group is checked once, so a glass command is
        /// incremented at most once per call.
        /// </summary>
        private void ShiftLiteIndex(double horizontalYPosition, ElevationMetadata elevationMetadata, ElevationWrapper elevationWrapper)
        {
            // This query is lazy and is re-run for every lite group in the loop below.
            var glassCommands = elevationWrapper.ElevationCommands.OfType<GlassCommand>();

            foreach (var liteGroup in elevationMetadata.Lites.Where(lite => lite.GlassCommandId != null).GroupBy(lite => lite.GlassCommandId))
            {
                var glassCommand = glassCommands.Where(command => command.Id == liteGroup.Key).FirstOrDefault();
                
                // !IsAddToElevation ensures this increment only affects lites that are in a glass command specifically for the lite.
                // We don't want this code to shift merges.
                if (glassCommand != null && !glassCommand.IsAddToElevation && liteGroup.First().Y >= horizontalYPosition)
                {
                    glassCommand.RowIndex++;
                }
            }
        }

        /// <summary>
        /// Reads SelectedPanels directly rather than a parameter. For a merge starting at a
        /// selected panel, if the starting horizontal's MaxY is at or above the new Y, both row
        /// indexes move up by one; for example From 2 and To 3 become 3 and 4. A To of -1 is kept
        /// as -1 in that case.
        /// </summary>
        private void ShiftMergeIndex(double horizontalYPosition, ElevationMetadata elevationMetadata, ElevationWrapper elevationWrapper)
        {
            foreach (var mergeCommand in elevationWrapper.ElevationCommands.OfType<MergeCommand>())
            {
                // For each merge command, if it is possible for the points that this point is connecting to shift upwards.
                // If the points this merge is connecting to are shifting down the page, increase the index of that row by one.

                bool isAffecting = SelectedPanels.Any(x => x == mergeCommand.FromPanel);
                if (isAffecting)
                {
                    var panel = elevationMetadata.Panels.FirstOrDefault(panel => panel.Number == mergeCommand.FromPanel);
                    if (panel != null)
                    {
                        var horizontal = panel.Horizontals.FirstOrDefault(horizontal => horizontal.RowNumber == mergeCommand.FromHorizontal);
                        if (horizontal != null && horizontal.MaxY >= horizontalYPosition)
                        {
                            mergeCommand.FromHorizontal++;
                            if (mergeCommand.ToHorizontal != -1)
                            {
                                mergeCommand.ToHorizontal++;
                            }
                        }
                        else if (mergeCommand.ToHorizontal == -1)
                        {
                            mergeCommand.ToHorizontal = panel.Horizontals.Count - 1;
                        }
                    }
                }
            }
        }

        public ICommand RemovePanelCommand { get; set; }

        /// <summary>
        /// A null argument is ignored, and removing a number that is not selected changes nothing.
        /// </summary>
        private void RemovePanel(int? panel)
        {
            if (panel != null)
            {
                SelectedPanels.Remove(panel.Value);
            }
        }

        public DelegateCommand ShowCommandListCommand =>
            _showCommandListCommand ?? (_showCommandListCommand =  new DelegateCommand(NavigateBackToCommandsView));

        /// <summary>
        /// A null RegionManager is reported through the error logger instead of navigating, so no
        /// exception reaches the caller.
        /// </summary>
        private void NavigateBackToCommandsView()
        {
            try
            {
                if (RegionManager == null)
                {
                    throw new NullReferenceException("RegionManager is null.");
                }
                RegionManager?.RequestNavigate("HorizontalToolTabRegion", "HorizontalToolTabView");
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        /// <summary>
        /// Replaces the whole selection with the behavior's current set rather than applying a
        /// difference.
        /// </summary>
        private void PanelSelectionBehavior_SelectedEntitiesChanged(object sender, PanelSelectionEventArgs e)
        {
            SelectedPanels.Clear();
            SelectedPanels.AddRange(e.SelectedPanels);
        }

        /// <summary>
        /// Continuous horizontals need at least two adjacent panels: {2, 3, 4} has min 2, max 4 and
        /// count 3, so it is valid, while {2, 4} (count 2 against span 3) and {5} are not. An empty
        /// selection leaves the previous value.
        /// </summary>
        private void OnSelectedPanelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedPanels.Count() > 0)
            {
                var minPanel = SelectedPanels.Min();
                var maxPanel = SelectedPanels.Max();
                var isValidContinuousPanelRange = SelectedPanels.Count() == (maxPanel - minPanel) + 1;
                IsValidContinuous = isValidContinuousPanelRange && SelectedPanels.Count() > 1;
            }

            AddHorizontalCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Ignores updates for framing systems other than the active elevation's one. For a match,
        /// it replaces the elevation's copy and rebuilds the assembly list.
        /// </summary>
        private void OnFramingSystemUpdated(FramingSystem framingSystem)
        {
            if (ActiveElevation != null)
            {
                if (ActiveElevation.FramingSystem?.Id == framingSystem.Id)
                {
                    ActiveElevation.FramingSystem = framingSystem;
                    UpdateAssemblyList(framingSystem);
                }
            }
        }

        /// <summary>
        /// Lists deep copies of the assemblies whose Type is ExtentionMember, naming unnamed ones
        /// "(no name)". Selection is then restored by the previous Id, else the first default, else
        /// the first entry, and it is null when none qualify.
        /// </summary>
        private void UpdateAssemblyList(FramingSystem framingSystem)
        {
            string selectedAssemblyId = SelectedAssembly?.Id;
            HorizontalAssemblies.Clear();

            if (framingSystem != null)
            {
                foreach (var assembly in framingSystem.Assemblies)
                {
                    if (assembly.Type == AssemblyType.ExtentionMember)
                    {
                        var copy = assembly.DeepCopy();
                        if (copy.Name == null)
                        {
                            copy.Name = "(no name)";

                            // Counts every assembly in the framing system, not only the listed
                            // kind, so the copy is marked default only when it is the framing
                            // system's sole assembly.
                            if (framingSystem.Assemblies.Count == 1)
                            {
                                copy.Default = true;
                            }
                        }
                        HorizontalAssemblies.Add(copy);
                    }
                }
            }

            if (selectedAssemblyId != null)
            {
                SelectedAssembly = HorizontalAssemblies
                    .FirstOrDefault(a => a.Id == selectedAssemblyId);
            }
            if (SelectedAssembly == null)
            {
                SelectedAssembly = HorizontalAssemblies.FirstOrDefault(a => a.Default);
            }
            if (SelectedAssembly == null)
            {
                SelectedAssembly = HorizontalAssemblies.FirstOrDefault();
            }
        }

        public override void DisableControlsOnAsyncActionExecute()
        {
            CancelButtonIsEnabled = false;
            SaveButtonIsEnabled = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            SaveButtonIsEnabled = true;
            CancelButtonIsEnabled = true;
        }
    }
}
