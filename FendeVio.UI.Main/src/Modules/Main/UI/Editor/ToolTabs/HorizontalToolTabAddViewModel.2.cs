/*
 * Drives the editor tab that adds a horizontal to panels of the active elevation, or edits an
 * existing one. Panel picks come from a PanelSelectionBehavior or from the all/none/odd/even
 * toggles and land in SelectedPanels. Each change to SelectedPanels recomputes the continuous
 * check and re-queries whether the add command may run. OnNavigatedTo either adopts the wrapper
 * from an edit request or builds a fresh HorizontalPositionWrapper, and the setters of
 * SelectedAssembly, PointOfOrigin and SelectedCommandName push their values into that wrapper.
 * AddHorizontal turns the wrapper and selection into a HorizontalCommand or
 * SpacedHorizontalCommand on the elevation, renumbering glass and merge rows for a single
 * horizontal, then saves it. Activate and Deactivate attach and detach the event subscriptions and
 * the drawing behaviour.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FendeVio.Core.Metadata;
using ValvoTec.Controls;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class HorizontalToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IDrawingBehaviorsService _drawingBehaviorService;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// The order is relied on: First() is the plain horizontal, ElementAt(1) the continuous one
        /// and ElementAt(2) the equally spaced one. SelectedCommandName and IsContinuous also
        /// compare against these exact strings, so renaming an entry here changes behaviour.
        /// </summary>
        public IEnumerable<string> CommandNames { get; set; } = new List<string>()
        {
            "Horizontal",
            "Continuous Horizontal",
            "Equally-Spaced Horizontals"
        };
        /// <summary>
        /// These origin strings are both the choices the user sees and the values AddHorizontal
        /// compares with ==, so the list and the comparisons must use the same constants.
        /// </summary>
        private const string ORIGIN_BOTTOM_OF_FRAME = "from the bottom of the elevation";
        private const string ORIGIN_TOP_MOST_HORIZONTAL = "above the highest horizontal";
        private const string ORIGIN_TOP_OF_FRAME = "from the top of the elevation";
        private bool _editMode;
        private FramingSystemAssembly _selectedAssembly;
        private string _pointOfOrigin;
        private HorizontalPositionWrapper _positionWrapper;
        private bool _allIsChecked;
        private bool _noneIsChecked;
        private bool _oddIsChecked;
        private bool _evenIsChecked;
        private string _selectedCommandName;
        private bool _isValidContinuous;
        private Vendor _vendor;
        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        public bool EditMode
        {
            get => _editMode;
            set => SetProperty(ref _editMode, value);
        }
        public FramingSystemAssembly SelectedAssembly
        {
            get => _selectedAssembly;
            set
            {
                // Besides storing the value, this copies the assembly id into the current wrapper,
                // but only for a non-null value, so clearing the selection leaves the wrapper's
                // old id in place.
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
            get => _horizontalAssemblies;
            set => SetProperty(ref _horizontalAssemblies, value);
        }
        /// <summary>
        /// Besides storing the value, this updates the wrapper's origin and makes the add command
        /// re-evaluate.
        /// </summary>
        public string PointOfOrigin
        {
            get => _pointOfOrigin;
            set
            {
                SetProperty(ref _pointOfOrigin, value);
                AddHorizontalCommand.RaiseCanExecuteChanged();
                if (HorizontalWrapper != null)
                {
                    HorizontalWrapper.PointOfOrigin = value;
                }
            }
        }
        /// <summary>
        /// Activate picks Last() of this list as the default, which is ORIGIN_BOTTOM_OF_FRAME.
        /// </summary>
        public IEnumerable<string> PointsOfOrigin => new List<string>() { ORIGIN_TOP_MOST_HORIZONTAL, ORIGIN_TOP_OF_FRAME, ORIGIN_BOTTOM_OF_FRAME };
        public HorizontalPositionWrapper HorizontalWrapper
        {
            get => _positionWrapper;
            set
            {
                // The handler is moved from the old wrapper to the new one, so only the current
                // wrapper's HasErrors changes re-query the add command.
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
            get => _saveButtonIsEnabled;
            set => SetProperty(ref _saveButtonIsEnabled, value);
        }
        public bool CancelButtonIsEnabled
        {
            get => _cancelButtonIsEnabled;
            set => SetProperty(ref _cancelButtonIsEnabled, value);
        }
        /// <summary>
        /// Turning a toggle on replaces the whole selection; turning it off leaves SelectedPanels
        /// as it is.
        /// </summary>
        public bool AllIsChecked
        {
            get => _allIsChecked;
            set
            {
                SetProperty(ref _allIsChecked, value);
                if (value == true)
                {
                    SelectedPanels.Clear();
                    if (ElevationMetadata != null)
                    {
                        // Every panel number of the elevation is selected; with no metadata the
                        // selection just stays empty after Clear.
                        SelectedPanels.AddRange(ElevationMetadata.Panels.Select(p => p.Number));
                    }
                }
            }
        }
        public bool NoneIsChecked
        {
            get => _noneIsChecked;
            set
            {
                SetProperty(ref _noneIsChecked, value);
                if (value == true) SelectedPanels.Clear();
            }
        }
        public bool OddIsChecked
        {
            get => _oddIsChecked;
            set
            {
                SetProperty(ref _oddIsChecked, value);
                if (value == true)
                {
                    SelectedPanels.Clear();
                    if (ElevationMetadata != null)
                    {
                        // Only panel numbers with remainder 1 are kept, so for panels 1 to 4 this
                        // selects 1 and 3.
                        SelectedPanels.AddRange(ElevationMetadata.Panels.Select(p => p.Number).Where(p => p % 2 == 1));
                    }
                }
            }
        }
        public bool EvenIsChecked
        {
            get => _evenIsChecked;
            set
            {
                SetProperty(ref _evenIsChecked, value);
                if (value == true)
                {
                    SelectedPanels.Clear();
                    if (ElevationMetadata != null)
                    {
                        // For panels 1 to 4 this selects 2 and 4.
                        SelectedPanels.AddRange(ElevationMetadata.Panels.Select(p => p.Number).Where(p => p % 2 == 0));
                    }
                }
            }
        }
        public string SelectedCommandName
        {
            get => _selectedCommandName;
            set
            {
                SetProperty(ref _selectedCommandName, value);
                // IsContinuous is derived from this name, so its change is raised here by hand.
                RaisePropertyChanged(nameof(IsContinuous));

                if (HorizontalWrapper != null)
                {
                    // The flag is true only for the exact equally-spaced name; it is written only
                    // when a wrapper already exists, which is why OnNavigatedTo creates the
                    // wrapper before setting this name.
                    HorizontalWrapper.IsEqualHorizontal = _selectedCommandName == "Equally-Spaced Horizontals";
                }
            }
        }
        /// <summary>
        /// Set by OnSelectedPanelChanged when the selection is a run of consecutive panel numbers
        /// of at least two.
        /// </summary>
        public bool IsValidContinuous
        {
            get => _isValidContinuous;
            set
            {
                SetProperty(ref _isValidContinuous, value);
            }
        }
        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }
        private DelegateCommand _addHorizontalCommand;
        private PanelSelectionBehavior _panelSelectionBehavior;
        private DelegateCommand _showCommandListCommand;
        private ObservableCollection<FramingSystemAssembly> _horizontalAssemblies = new ObservableCollection<FramingSystemAssembly>();
        private bool _saveButtonIsEnabled = true;
        private bool _cancelButtonIsEnabled = true;
        private ObservableCollection<int> _selectedPanels = new ObservableCollection<int>();
        public ObservableCollection<int> SelectedPanels
        {
            get => _selectedPanels;
            set
            {
                SetProperty(ref _selectedPanels, value);
            }
        }
        /// <summary>
        /// Derived from the name alone; AddHorizontal copies it into both plain and equally spaced
        /// commands.
        /// </summary>
        public bool IsContinuous => SelectedCommandName == "Continuous Horizontal";
        public HorizontalToolTabAddViewModel(
            IAppService appService,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            IDrawingBehaviorsService drawingBehaviorService,
            ILocalUserSettingsService localUserSettingsService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext
            ) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _appService = appService;
            _messageDialog = messageDialog;
            _drawingBehaviorService = drawingBehaviorService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;

            // Any change to the selection, including one made by the toggles or RemovePanel, goes
            // through OnSelectedPanelChanged.
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
            RemovePanelCommand = new DelegateCommand<int?>(RemovePanel);
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Removes the panel selection behaviour from the drawing, clears panel highlighting
            // and drops this view model's subscriptions so a hidden tab no longer reacts to
            // elevation or selection events.
            _drawingBehaviorService.RemoveAll();
            cpa.GetEvent<JobFramingSystemChangedEvent>().Unsubscribe(OnFramingSystemUpdated);
            cpa.GetEvent<HighlightAllPanelsEvent>().Publish(new HighlightEventArgs { Highlight = false });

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
        /// Being async void, everything after the vendor request runs only once that request
        /// finishes, and exceptions it throws cannot be awaited by the caller.
        /// </summary>
        public override async void Activate()
        {
            HintMessage = "Left click to select/deselect the panels to which you want to add a horizontal.";

            base.Activate();

            // Defaults: the plain horizontal command and the bottom-of-elevation origin.
            SelectedCommandName = CommandNames.First();
            PointOfOrigin = PointsOfOrigin.Last();

            if (HorizontalWrapper != null)
            {
                HorizontalWrapper.PropertyChanged += Horizontal_PropertyChanged;
            }

            if (_appService.Job != null)
            {
                // The vendor is loaded once and cached on the job; a failed request is logged and
                // the rest of activation still runs with Vendor left as before.
                if (_appService.Job.Vendor == null)
                {
                    try
                    {
                        Vendor = await _apiClient.Vendors.GetByIdAsync(_appService.Job.VendorId);
                        _appService.Job.Vendor = Vendor;
                    }
                    catch (Exception ex)
                    {
                        _errorLogger.Catch(ex, true);
                    }
                }
                else
                {
                    Vendor = _appService.Job.Vendor;
                }
            }
            
            if (ActiveElevation != null)
            {
                // Fills the assembly list from the elevation's framing system, keeps any previous
                // choice and otherwise takes the first entry, then installs panel selection in the
                // drawing.
                UpdateAssemblyList(ActiveElevation.FramingSystem);
                SelectedAssembly = SelectedAssembly ?? HorizontalAssemblies.FirstOrDefault();
                LoadBehavior();
            }
            
            SelectedPanels.CollectionChanged += OnSelectedPanelChanged;
            cpa.GetEvent<JobFramingSystemChangedEvent>().Subscribe(OnFramingSystemUpdated);
        }

        public void LoadBehavior()
        {
            // Clears every behaviour on the drawing before adding a fresh PanelSelectionBehavior,
            // so repeated calls do not stack selection tools.
            _drawingBehaviorService.RemoveAll();

            if (ElevationMetadata == null)
            {
                // Without elevation metadata there are no panels to select, so the tab returns to
                // the command list instead.
                NavigateBackToCommandsView();
                return;
            }

            _panelSelectionBehavior = new PanelSelectionBehavior();
            _panelSelectionBehavior.SelectedEntitiesChanged += PanelSelectionBehavior_SelectedEntitiesChanged;

            _drawingBehaviorService.AddBehavior(_panelSelectionBehavior);
        }
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            // An edit belongs to the elevation it was opened on, so switching elevations while
            // editing leaves the editor rather than carrying the edit over.
            if (EditMode)
            {
                NavigateBackToCommandsView();
                return;
            }

            base.OnActiveElevationChanged(elevationWrapper);

            UpdateAssemblyList(ActiveElevation?.FramingSystem);

            LoadBehavior();

            // After a switch the new elevation starts with all of its panels selected.
            _panelSelectionBehavior?.SelectAll();
        }
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // An EditHorizontalCommandRequest in the "request" parameter opens edit mode; any
                // other or missing request falls through to creating a new horizontal.
                var request = navigationContext.Parameters["request"];
                if (request != null)
                {
                    var requestType = request as EditHorizontalCommandRequest;
                    if (requestType != null)
                    {
                        HorizontalWrapper = requestType.Wrapper;

                        if (_panelSelectionBehavior != null)
                        {
                            // The selection is emptied before asking the behaviour to select the
                            // wrapper's panels, because the SelectedEntitiesChanged handler
                            // replaces SelectedPanels with whatever the behaviour reports.
                            SelectedPanels.Clear();
                            _panelSelectionBehavior.SelectPanels(HorizontalWrapper.Panels?.ToList());
                        }

                        // The command name follows the model type: a SpacedHorizontalCommand
                        // selects the equally spaced entry, a continuous HorizontalCommand the
                        // continuous entry, and a non-continuous one keeps the current name.
                        if (HorizontalWrapper.Model is SpacedHorizontalCommand)
                        {
                            HorizontalWrapper.IsEqualHorizontal = true;
                            SelectedCommandName = CommandNames.ElementAt(2);
                        }
                        else if (HorizontalWrapper.Model is HorizontalCommand horizontalCommand)
                        {
                            if (horizontalCommand.IsContinuous == true)
                            {
                                SelectedCommandName = CommandNames.ElementAt(1);
                            }
                        }

                        EditMode = true;

                        // The assembly is matched by id against the loaded list; if none matches,
                        // SelectedAssembly keeps its previous value.
                        foreach (var assembly in HorizontalAssemblies)
                        {
                            if (assembly.Id == HorizontalWrapper.AssemblyId)
                            {
                                SelectedAssembly = assembly;
                            }
                        }

                        // Edits always show the bottom-of-elevation origin, and setting it also
                        // writes that origin into the wrapper.
                        PointOfOrigin = ORIGIN_BOTTOM_OF_FRAME;
                        return;
                    }
                }

                // A new wrapper starts at position 0 with the current origin, selection, metadata
                // and assembly; assigning it through the property also hooks its PropertyChanged.
                HorizontalWrapper = new HorizontalPositionWrapper(
                    model: new HorizontalCommand(),
                    position: 0,
                    pointOfOrigin: PointOfOrigin,
                    panels: SelectedPanels,
                    metadata: this.ElevationMetadata,
                    assemblyId: this.SelectedAssembly?.Id,
                    horizontalAssemblies: this.HorizontalAssemblies.ToList()
                );
                // A "commandName" navigation parameter preselects the kind of horizontal; null or
                // empty falls back to the plain one.
                var commandName = navigationContext.Parameters.GetValue<string>("commandName");
                if (string.IsNullOrEmpty(commandName))
                    SelectedCommandName = CommandNames.First();
                else
                    SelectedCommandName = commandName;

                EditMode = false;

                if (_panelSelectionBehavior != null)
                {
                    // A new horizontal starts with every panel selected.
                    _panelSelectionBehavior.SelectAll();
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }
        
        private void Horizontal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasErrors changes matter, since the equally spaced branch of CanAddHorizontal
            // reads the wrapper's Error.
            if (e.PropertyName == nameof(HorizontalWrapper.HasErrors))
            {
                AddHorizontalCommand.RaiseCanExecuteChanged();
            }
        }
        public DelegateCommand AddHorizontalCommand
        {
            get
            {
                // Created on first use; ObservesProperty re-queries CanAddHorizontal when
                // ElevationMetadata, HorizontalWrapper or SelectedAssembly raise PropertyChanged,
                // and other inputs call RaiseCanExecuteChanged directly.
                return _addHorizontalCommand ?? (_addHorizontalCommand = new DelegateCommand(AddHorizontal, CanAddHorizontal)
                    .ObservesProperty(() => ElevationMetadata)
                    .ObservesProperty(() => HorizontalWrapper)
                    .ObservesProperty(() => SelectedAssembly));
            }
        }

        /// <summary>
        /// Metadata, a wrapper and an assembly are required in every case. A single horizontal
        /// further needs a position above 0 and at least one selected panel; an equally spaced set
        /// needs a count above 0, at least one panel and no wrapper Error. For example, position 0
        /// with two panels selected disables the button.
        /// </summary>
        private bool CanAddHorizontal()
        {
            if (ElevationMetadata == null)
            {
                return false;
            }
            else if (HorizontalWrapper == null)
            {
                return false;
            }
            else if (SelectedAssembly == null)
            {
                return false;
            }
            else if (!HorizontalWrapper.IsEqualHorizontal
                && HorizontalWrapper.Position > 0
                && SelectedPanels.Count() > 0
                && PointsOfOrigin != null)
            {
                return true;
            }
            else if (HorizontalWrapper.IsEqualHorizontal == true
                && HorizontalWrapper.NumberOfEqualHorizontals > 0
                && SelectedAssembly != null
                && SelectedPanels.Count() > 0
                && HorizontalWrapper.Error == null)
            {
                return true;
            }
            
            return false;
        }
        private async void AddHorizontal()
        {
            try
            {
                // These checks repeat the CanAddHorizontal preconditions plus the active
                // elevation; a failure throws into the catch below and is logged instead of adding
                // anything.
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

                var panels = ElevationMetadata.Panels
                        .Where(mp => SelectedPanels.Contains(mp.Number))
                        .ToList();

                // In edit mode the existing command is updated through the wrapper and no new
                // command is built.
                if (EditMode)
                {
                    await this.ExecuteAsyncAction(SaveHorizontalChangesAsync);

                    NavigateBackToCommandsView();
                    return;
                }

                   
                double position;
                if (!HorizontalWrapper.IsEqualHorizontal)
                {
                    position = HorizontalWrapper.Position;
                    var y = 0.0;

                    // y is the reference height and starts at 0. For the top-most-horizontal
                    // origin, a qualifying horizontal at Y 60 with profile 2.5 gives y 62.5, so
                    // position 10 places the new horizontal at 72.5.
                    if (PointOfOrigin == ORIGIN_TOP_MOST_HORIZONTAL)
                    {
                        foreach (var panel in panels)
                        {
                            if (panel.Horizontals.Count >= 2 && panel.Horizontals[panel.Horizontals.Count - 2].Assembly.Type != AssemblyType.Sill)
                            {
                                // The second-to-last entry in Horizontals is taken as the highest
                                // interior horizontal, and its Y plus its Profile is the top edge.
                                // Panels with fewer than two horizontals, or with only the sill
                                // below the head, add nothing, so y stays 0 when none qualify.
                                var horizontal = panel.Horizontals[panel.Horizontals.Count - 2];

                                y = Math.Max(horizontal.Y + horizontal.Profile, y);
                            }
                        }
                    }
                    else if (PointOfOrigin == ORIGIN_BOTTOM_OF_FRAME)
                    {
                        foreach (var panel in panels)
                        {
                            // Starting from 0, y only drops for a panel whose Y is below 0; with
                            // all panels at Y 0 and position 10 the result is 10.
                            y = Math.Min(panel.Y, y);
                        }
                    }
                    else if (PointOfOrigin == ORIGIN_TOP_OF_FRAME)
                    {
                        foreach (var panel in panels)
                        {
                            // y becomes the highest panel top and the offset is measured downward:
                            // TopY 120 and position 10 give 110.
                            y = Math.Max(panel.TopY, y);
                        }
                        position *= -1;
                    }

                    var finalPosition = y + position;
                    AddHorizontalToElevation(SelectedPanels, finalPosition, ActiveElevation, SelectedAssembly, ElevationMetadata);
                }
                else
                {
                    var elevationCommands = ActiveElevation.ElevationCommands;
                    // An equally spaced set is stored as one command holding the count, always
                    // with the explicit panel list and a new group id; unlike a single horizontal,
                    // no lite or merge rows are shifted for it.
                    var equallySpacedHorizontalCommand = new SpacedHorizontalCommand();
                    equallySpacedHorizontalCommand.AssemblyId = SelectedAssembly.Id;
                    equallySpacedHorizontalCommand.Count = HorizontalWrapper.NumberOfEqualHorizontals;
                    equallySpacedHorizontalCommand.Panels = SelectedPanels.ToList();
                    equallySpacedHorizontalCommand.HorizontalGroupId = ObjectId.GenerateNewId().ToString();
                    equallySpacedHorizontalCommand.IsContinuous = IsContinuous;
                    elevationCommands.Add(equallySpacedHorizontalCommand);
                    ActiveElevation.UpdateModel();
                }
                // Both branches have changed the elevation's commands; this saves the wrapper and
                // selection, reprocesses the elevation and patches the job.
                await this.ExecuteAsyncAction(SaveHorizontalChangesAsync);

                // The position reset is wrapped in IsNotInDrawing on the model. The offset is kept
                // for the top-most-horizontal origin, where each add measures again from the
                // panels' highest horizontal at that time.
                HorizontalWrapper.Model.IsNotInDrawing = true;

                if (PointOfOrigin != ORIGIN_TOP_MOST_HORIZONTAL)
                {
                    HorizontalWrapper.Position = 0;
                }
                HorizontalWrapper.Model.IsNotInDrawing = false;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }
        /// <summary>
        /// The rows of existing glass and merge commands are shifted before the new command is
        /// added, comparing against the metadata as it was before this horizontal existed.
        /// </summary>
        private void AddHorizontalToElevation(ObservableCollection<int> panels, double horizontalPosition, ElevationWrapper elevationWrapper, FramingSystemAssembly SelectedAssembly, ElevationMetadata elevationMetadata)
        {
            ShiftLiteIndex(horizontalPosition, elevationMetadata, elevationWrapper);
            
            ShiftMergeIndex(horizontalPosition, elevationMetadata, elevationWrapper);

            // Add the horizontal command

            var elevationCommands = elevationWrapper.ElevationCommands;
            var newHorizontalCommand = new HorizontalCommand();

            newHorizontalCommand.AssemblyId = SelectedAssembly.Id;
            // With 4 panels on the elevation, selecting all 4 stores null, while selecting 3 and 1
            // stores [1, 3].
            newHorizontalCommand.Panels = panels.Count < elevationMetadata.Panels.Count() 
                                        ? panels.OrderBy(x=>x).ToList() 
                                        : null; // If all panels, store these as null
            newHorizontalCommand.Y = horizontalPosition;
            // ObjectId.GenerateNewId gives each added horizontal its own group id string.
            newHorizontalCommand.HorizontalGroupId = ObjectId.GenerateNewId().ToString();
            newHorizontalCommand.IsContinuous = this.IsContinuous;
            newHorizontalCommand.ContinuousHorizontalInterruptsLeftJamb = HorizontalWrapper?.ContinuousHorizontalInterruptsLeftJambs;
            newHorizontalCommand.ContinuousHorizontalInterruptsRightJamb = HorizontalWrapper?.ContinuousHorizontalInterruptsRightJambs;
            newHorizontalCommand.Version = 1;
            elevationCommands.Add(newHorizontalCommand);

            // UpdateModel is called after the command list changes so the elevation model reflects
            // the new command.
            elevationWrapper.UpdateModel();

        }
        /// <summary>
        /// Lites are grouped by their glass command; a command not flagged IsAddToElevation has its
        /// RowIndex raised by one when the first lite of its group sits at or above the new Y.
        /// Lites without a GlassCommandId are ignored.
        /// </summary>
        private void ShiftLiteIndex(double horizontalYPosition, ElevationMetadata elevationMetadata, ElevationWrapper elevationWrapper)
        {
            var glassCommands = elevationWrapper
                .ElevationCommands
                .OfType<GlassCommand>();

            foreach (var liteGroup in elevationMetadata.Lites.Where(lite => lite.GlassCommandId != null).GroupBy(lite => lite.GlassCommandId))
            {
                var command = glassCommands.Where(command => command.Id == liteGroup.Key).FirstOrDefault();

                if (command != null && !command.IsAddToElevation && liteGroup.First().Y >= horizontalYPosition)
                {
                    command.RowIndex++;
                }
            }
        }
        /// <summary>
        /// Only merges starting in a selected panel are touched, and the panel list read here is
        /// SelectedPanels rather than a parameter.
        /// </summary>
        private void ShiftMergeIndex(double horizontalYPosition, ElevationMetadata elevationMetadata, ElevationWrapper elevationWrapper)
        {
            var mergeCommands = elevationWrapper
                .ElevationCommands
                .OfType<MergeCommand>();

            foreach (var mergeCommand in mergeCommands)
            {
                if (SelectedPanels.Any(x => x == mergeCommand.FromPanel))
                {

                    var panel = elevationMetadata.Panels.FirstOrDefault(panel => panel.Number == mergeCommand.FromPanel);
                    if (panel != null)
                    {
                        var horizontal = panel.Horizontals.FirstOrDefault(horizontal => horizontal.RowNumber == mergeCommand.FromHorizontal);
                        // If the merge's starting row reaches up to or past the new Y, both row
                        // numbers move up by one; -1 as ToHorizontal is left alone because it is
                        // not a row number.
                        if (horizontal != null && horizontal.MaxY >= horizontalYPosition)
                        {
                            mergeCommand.FromHorizontal += 1;

                            if (mergeCommand.ToHorizontal != -1)
                            {
                                mergeCommand.ToHorizontal += 1;
                            }
                        }
                        else if (mergeCommand.ToHorizontal == -1)
                        {
                            // Otherwise an open-ended merge (-1) is pinned to the panel's current
                            // last row, counted before the new horizontal is added: with 4
                            // horizontals it becomes 3.
                            mergeCommand.ToHorizontal = panel.Horizontals.Count() - 1;
                        }
                    }
                }
            }
        }

        #region "RemovePanelCommand"
        public ICommand RemovePanelCommand { get; set; }

        /// <summary>
        /// A null argument is ignored; Remove takes out one occurrence of the number and triggers
        /// OnSelectedPanelChanged.
        /// </summary>
        private void RemovePanel(int? panel)
        {
            if (panel.HasValue)
            {
                SelectedPanels.Remove(panel.Value);
            }
        }
        #endregion
        #region "ShowCommandListCommand"
        public DelegateCommand ShowCommandListCommand
        {
            get
            {
                return _showCommandListCommand ?? (_showCommandListCommand = new DelegateCommand(NavigateBackToCommandsView));
            }
        }
        private void NavigateBackToCommandsView()
        {
            try
            {
                // A missing RegionManager is reported through the error logger rather than thrown
                // to the command caller.
                if (RegionManager == null)
                {
                    throw new NullReferenceException("RegionManager is null.");
                }

                // Navigates the tab region back to the horizontal command list view.
                RegionManager?.RequestNavigate("HorizontalToolTabRegion", "HorizontalToolTabView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }
        #endregion
        #region "Panel Selection"
        private void PanelSelectionBehavior_SelectedEntitiesChanged(object sender, PanelSelectionEventArgs e)
        {
            // The behaviour's selection replaces SelectedPanels wholesale rather than being merged
            // into it.
            SelectedPanels.Clear();
            SelectedPanels.AddRange(e.SelectedPanels);
        }
        #endregion
        private void OnSelectedPanelChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The selection counts as a consecutive run when its size equals max minus min plus
            // one: {3, 4, 5} gives 3 == 5 - 3 + 1 and is valid, while {2, 4} gives 2 against 3 and
            // is not.
            if (SelectedPanels.Count() > 0)
            {
                var firstPanel = SelectedPanels.Min();
                var lastPanel = SelectedPanels.Max();

                var isSequential = SelectedPanels.Count() == (lastPanel - firstPanel + 1);

                IsValidContinuous = isSequential && SelectedPanels.Count() > 1;
            }
            AddHorizontalCommand.RaiseCanExecuteChanged();

        }
        private void OnFramingSystemUpdated(FramingSystem framingSystem)
        {
            if (ActiveElevation != null)
            {
                // Only an update to the framing system the active elevation uses is applied; it
                // replaces that system on the elevation and rebuilds the assembly list.
                if (ActiveElevation.FramingSystem?.Id == framingSystem.Id)
                {
                    ActiveElevation.FramingSystem = framingSystem;
                    UpdateAssemblyList(framingSystem);
                }
            }
        }
        private void UpdateAssemblyList(FramingSystem framingSystem)
        {
            // The current choice is remembered by id because the list is rebuilt from deep copies,
            // so the old instance would not be found again.
            var selectedAssemblyId = SelectedAssembly?.Id;

            HorizontalAssemblies.Clear();

            if (framingSystem != null)
            {
                foreach (FramingSystemAssembly assembly in framingSystem.Assemblies)
                {
                    if (assembly.Type == AssemblyType.HorizontalMullion)
                    {
                        // Only horizontal-mullion assemblies are listed, each as a deep copy, so
                        // naming or marking one default here does not change the framing system
                        // itself.
                        FramingSystemAssembly copy = assembly.DeepCopy();
                        if (copy.Name == null)
                        {
                            copy.Name = "(no name)";
                            // Default is set only when the framing system has exactly one assembly
                            // of any type.
                            if (framingSystem.Assemblies.Count == 1)
                            {
                                copy.Default = true;
                            }
                        }
                        HorizontalAssemblies.Add(copy);
                    }
                }
            } 
            
            // The selection falls back in order: the same id, then an assembly marked Default,
            // then the first one, and stays null for an empty list.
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

        /// <summary>
        /// Overrides the base hooks for asynchronous actions: while one runs, Save and Cancel are
        /// both disabled.
        /// </summary>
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

        private async Task SaveHorizontalChangesAsync()
        {
            // The current selection is copied into the wrapper before it writes itself to the
            // model.
            HorizontalWrapper.Panels = SelectedPanels.ToList();
            HorizontalWrapper.SaveToModel();

            // Marking the elevation dirty before ProcessActiveElevation, then sending the job to
            // the API, keeps the redrawn elevation and the stored job in step.
            ActiveElevation.Model.IsDirty = true;
            await _appService.ProcessActiveElevation();

            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }
    }
}
