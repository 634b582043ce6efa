/*
 * Lets the user pick elements in the active elevation's drawing and give them an alternate
 * assembly, saved as one UpdateAssemblyCommand per element. OnNavigatedTo installs a selection
 * behavior and highlights elements that already have update commands. Each selection change
 * replaces ElementsToUpdate, rebuilds Assemblies through UpdateAssemblies and re-evaluates
 * SaveCommand. Save turns the selection into commands, adds them to the elevation, reprocesses the
 * elevation, patches the job and navigates back to AssemblyToolTabView. NewAssembly opens the
 * framing system assembly dialog for the selection's type and then refreshes the list. Deactivate
 * depends on OnNavigatedTo having run first, because it unsubscribes from the behavior created
 * there.
 */
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using System.Collections.ObjectModel;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Elevations;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.Profiles;
using FendeVio.Modules.Main.UI.Reports;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Models.Properties;
using FendeVio.Models.SimpleTypes;
using FendeVio.Processing;
using FendeVio.UI.Common.Authorization;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly;

/// <summary>
/// Tool-tab view model for the "add alternate assembly" step; all its navigation goes through the
/// "AssemblyToolTabRegion" region.
/// </summary>
public class AssemblyToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
{
    private IAppService _appService;
    private readonly IDrawingBehaviorsService _drawingBehaviorService;
    private readonly ApiClient apiClient;
    private readonly IDataCacheClient _dataCacheClient;
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// Snapshot of the UpdateAssemblyCommand entries already on the active elevation, retaken on
    /// each OnNavigatedTo and used only to build the highlight lists.
    /// </summary>
    private List<UpdateAssemblyCommand> _existingUpdateAssemblyCommands;
    private bool _isEnabledNewAssemblyType;
    private AssemblyBase _selectedAssembly;
    /// <summary>
    /// Created anew in each OnNavigatedTo; Deactivate unsubscribes from it and removes it from the
    /// drawing.
    /// </summary>
    private AlternateSelectionBehavior _selectionBehavior;

    public AssemblyToolTabAddViewModel
    (
        IAppService appService,
        IEventAggregator eventAggregator,
        IMessageDialog messageDialog,
        IDrawingBehaviorsService
        drawingBehaviorService,
        IDataCacheClient dataCacheClient,
        ILocalUserSettingsService localUserSettingsService,
        ApiClient apiClient,
        IErrorLogger errorLogger,
        IEditorPermissionContext editorPermissionContext,
        IErrorContext errorContext
    )
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
    {
        _dataCacheClient = dataCacheClient;
        _appService = appService;
        _drawingBehaviorService = drawingBehaviorService;
        this.apiClient = apiClient;
        this._errorLogger = errorLogger;
    }

    public IWindowManager WindowManager { get; set; }
    public IRegionManager RegionManager { get; set; }

    /// <summary>
    /// Bound enable flags for the three buttons; the async hooks, Save, Cancel and NewAssembly all
    /// toggle them.
    /// </summary>
    private bool _isEnabledCancelCommand = true;
    public bool IsEnabledCancelCommand
    {
        get { return _isEnabledCancelCommand; }
        set { SetProperty(ref _isEnabledCancelCommand, value); }
    }

    private bool _isEnabledSaveCommand = true;
    public bool IsEnabledSaveCommand
    {
        get { return _isEnabledSaveCommand; }
        set { SetProperty(ref _isEnabledSaveCommand, value); }
    }

    public bool IsEnabledNewAssemblyType
    {
        get { return _isEnabledNewAssemblyType; }
        set { SetProperty(ref _isEnabledNewAssemblyType, value); }
    }

    /// <summary>
    /// Assemblies the user can choose for the current selection; UpdateAssemblies clears and
    /// refills it on every selection change.
    /// </summary>
    private ObservableCollection<AssemblyBase> _assemblies = new ObservableCollection<AssemblyBase>();
    public ObservableCollection<AssemblyBase> Assemblies
    {
        get { return _assemblies; }
        set { SetProperty(ref _assemblies, value); }
    }

    public AssemblyBase SelectedAssembly
    {
        get { return _selectedAssembly; }
        set { SetProperty(ref _selectedAssembly, value); }
    }

    /// <summary>
    /// The selected drawing objects, replaced as a whole by each selection event; GetType treats
    /// only MetaHorizontal and MetaVertical entries as having a real assembly type.
    /// </summary>
    private List<object> _elementsToUpdates = new();
    public List<object> ElementsToUpdate
    {
        get { return _elementsToUpdates; }
        set { SetProperty(ref _elementsToUpdates, value); }
    }

    /// <summary>
    /// Base-class hook: turns off all three buttons while an async action runs.
    /// </summary>
    public override void DisableControlsOnAsyncActionExecute()
    {
        IsEnabledCancelCommand = false;
        IsEnabledSaveCommand = false;
        IsEnabledNewAssemblyType = false;
    }

    /// <summary>
    /// Turns all three buttons back on without checking the selection, so Save sets Save and New
    /// Assembly back to false after its async action ends.
    /// </summary>
    public override void EnableControlsAfterAsyncActionExecute()
    {
        IsEnabledSaveCommand = true;
        IsEnabledCancelCommand = true;
        IsEnabledNewAssemblyType = true;
    }

    /// <summary>
    /// Returning true lets Prism region navigation reuse this instance for each navigation to the
    /// view, so state is reset in OnNavigatedTo rather than in a constructor.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    /// <summary>
    /// Detaches the selection handler and removes every drawing behavior, so later clicks in the
    /// drawing no longer reach this view model.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();
        _selectionBehavior.SelectedEntitiesChanged -= _selectionBehavior_SelectedEntitiesChanged;
        _drawingBehaviorService.RemoveAll();
    }

    /// <summary>
    /// Order matters: activate, snapshot existing update commands, build highlight lists, install
    /// the selection behavior, highlight, then clear any earlier selection.
    /// </summary>
    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        HintMessage = "Left click to select element(s) to update assembly";

        Activate();

        _existingUpdateAssemblyCommands = ActiveElevation.ElevationCommands.OfType<UpdateAssemblyCommand>().ToList();

        List<int> selectedPanelNumbers = new List<int>();
        List<AssemblySelection> assemblySelections = new List<AssemblySelection>();
        foreach (UpdateAssemblyCommand command in _existingUpdateAssemblyCommands)
        {
            // Panel-level types are highlighted by column number alone; for example, a Glazing
            // command on column 2 just adds 2.
            if (command.Type == AssemblyType.Glazing || command.Type == AssemblyType.HStiffener || command.Type == AssemblyType.Spacer)
            {
                selectedPanelNumbers.Add(command.MetaColumnNumber);
            }

            // Element-level types need both panel number and parent command id; for example, a
            // Rail command with MetaColumnNumber 3 and parent X becomes AssemblySelection {3, X}.
            // Commands of any other type are not highlighted.
            if(command.Type == AssemblyType.Rail || command.Type == AssemblyType.Sill || command.Type == AssemblyType.Fitting)
            {
                assemblySelections.Add(new AssemblySelection{PanelNumber = command.MetaColumnNumber, ParentCommandId = command.ParentCommandId});
            }
        }

        // Initialize selection behavior
        _selectionBehavior = new AlternateSelectionBehavior();
        // Subscribed before the behavior is added to the drawing, so no selection event is missed.
        _selectionBehavior.SelectedEntitiesChanged += _selectionBehavior_SelectedEntitiesChanged;

        // Remove all selection behaviors from the view, and add back
        // this one
        _drawingBehaviorService.RemoveAll();
        // RemoveAll first leaves this behavior as the only one active in the drawing.
        _drawingBehaviorService.AddBehavior(_selectionBehavior);

        // Highlighting is requested only after the behavior is attached to the drawing.
        _selectionBehavior.HighlightSelectableEntities(selectedPanelNumbers, assemblySelections);

        // Clears the list and the assembly options but not SelectedAssembly; UpdateAssemblies sets
        // that again when it finds options.
        ElementsToUpdate.Clear(); // Make sure to clear prior selections
        Assemblies.Clear();
    }

    /// <summary>
    /// Each selection event replaces the whole selection, rebuilds the options, then re-queries
    /// CanSave so the Save button follows the new state.
    /// </summary>
    private void _selectionBehavior_SelectedEntitiesChanged(object sender, AlternateSelectionEventArgs e)
    {
        ElementsToUpdate = e.SelectedObjects;
        UpdateAssemblies();
        SaveCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Only acts while this tool is active; otherwise it does nothing.
    /// </summary>
    public void CancelSelection()
    {
        if (IsActive)
        {
            Reset();
        }
    }

    /// <summary>
    /// Navigates the region back to AssemblyToolTabView, which leaves this add view.
    /// </summary>
    private void Reset()
    {
        RegionManager.RequestNavigate("AssemblyToolTabRegion", nameof(AssemblyToolTabView));
    }

    /// <summary>
    /// A selection belongs to one elevation, so switching elevations cancels the whole operation.
    /// </summary>
    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        Cancel();
    }

    /// <summary>
    /// Retrieves meta information of the selected element and returns
    /// a list of available assemblies
    /// </summary>
    private void UpdateAssemblies()
    {
        // Without an elevation, metadata or app service the options are left untouched, stale
        // entries included.
        if (ActiveElevation == null || ElevationMetadata == null || _appService == null)
        {
            return;
        }

        Assemblies.Clear();

        if (ElementsToUpdate.Count > 0)
        {
            object firstSelectedObject = ElementsToUpdate.First();
            var firstElementType = GetType(firstSelectedObject);

            // Every element is compared with the first; one different type (say a Rail among
            // Sills) gives a mixed selection.
            bool containsAnyOtherAssemblyTypes = ElementsToUpdate.Any(eu => GetType(eu) != firstElementType);

            if (containsAnyOtherAssemblyTypes)
            {
                // Only allow the user to update 1 assembly at a time
                IsEnabledNewAssemblyType = false;
                Assemblies.Clear();
                return;
            }

            // Save is turned back on here, but CanSave still needs a non-empty Assemblies list
            // before the command can run.
            IsEnabledSaveCommand = true;

            // Door jamb options come from the job's entrance rather than the framing system. The
            // EntranceCommand whose StartPanel equals the jamb's Entrance.PanelNumber gives the
            // entrance id, and that entrance's door frame supplies the matching fittings. First
            // throws if either lookup finds nothing.
            if (firstElementType == AssemblyType.LeftDoorJambFrameFitting)
            {
                var leftDoorJamb = firstSelectedObject as MetaVertical;

                // Get door fittings from job model using door entrance Id
                var entranceCommand = ActiveElevation.ElevationCommands
                    .OfType<EntranceCommand>()
                    .First(ec => ec.StartPanel == leftDoorJamb.Entrance.PanelNumber);

                var availableFittings = _appService.Job.Entrances
                    .First(e => e.Id == entranceCommand.EntranceId)
                    .DoorFrame
                    .Assemblies
                    .Where(a => a.Type == AssemblyType.LeftDoorJambFrameFitting);

                Assemblies.AddRange(availableFittings);
            }
            else if (firstElementType == AssemblyType.RightDoorJambFrameFitting)
            {
                var rightDoorJamb = firstSelectedObject as MetaVertical;

                // Get door fittings from job model using door entrance Id
                var entranceCommand = ActiveElevation.ElevationCommands
                    .OfType<EntranceCommand>()
                    .First(ec => ec.StartPanel == rightDoorJamb.Entrance.PanelNumber);

                var availableFittings = _appService.Job.Entrances
                    .First(e => e.Id == entranceCommand.EntranceId)
                    .DoorFrame
                    .Assemblies
                    .Where(a => a.Type == AssemblyType.RightDoorJambFrameFitting);

                Assemblies.AddRange(availableFittings);
            }
            else if (firstElementType == AssemblyType.Rail)
            {
                var availableRails = ActiveElevation.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.Rail);

                Assemblies.AddRange(availableRails);
            }
            else if (firstElementType == AssemblyType.Fitting)
            {
                var availableFittings = ActiveElevation.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.Fitting);

                Assemblies.AddRange(availableFittings);
            }
            else if (firstElementType == AssemblyType.Spacer)
            {
                var availableSpacers = ActiveElevation.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.Spacer);

                Assemblies.AddRange(availableSpacers);
            }
            else if(firstElementType == AssemblyType.HStiffener)
            {
                var availableHStiffeners = ActiveElevation.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.HStiffener);

                Assemblies.AddRange(availableHStiffeners);
            }
            else if (firstElementType == AssemblyType.Sill)
            {
                var availableSills = ActiveElevation.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.Sill);

                Assemblies.AddRange(availableSills);
            }
            else if (firstElementType == AssemblyType.Glazing)
            {
                var availableGlazing = ActiveElevation.FramingSystem.Assemblies
                    .Where(a => a.Type == AssemblyType.Glazing);

                Assemblies.AddRange(availableGlazing);
            }
            else if (firstElementType == AssemblyType.DoorHeaderHead)
            {
                var doorHeader = firstSelectedObject as MetaHorizontal;

                // Get door header assemblies from job model using door entrance Id
                foreach (var entranceCommand in ActiveElevation.ElevationCommands.OfType<EntranceCommand>())
                {
                    var panel = ElevationMetadata.Panels.FirstOrDefault(p => p.Number == entranceCommand.StartPanel);
                    if (panel != null)
                    {
                        bool containsDoorHeader = panel.Horizontals
                            .Any(h =>
                                h.HorizontalGroupId == doorHeader.HorizontalGroupId &&
                                h.X == doorHeader.X &&
                                h.Y == doorHeader.Y
                            );
                        if (containsDoorHeader)
                        {
                            var availableDoorHeaders = _appService.Job.Entrances
                                .First(e => e.Id == entranceCommand.EntranceId)
                                .DoorFrame
                                .Assemblies
                                .Where(a => a.Type == AssemblyType.DoorHeaderHead);

                            Assemblies.AddRange(availableDoorHeaders);
                            break;
                        }
                    }
                }
            }
            else if (firstElementType == AssemblyType.TransomHeaderHead)
            {
                var transomHeader = firstSelectedObject as MetaHorizontal;

                // Get door transom assemblies from job model using entrance Id of door in that elevation
                foreach (var entranceCommand in ActiveElevation.ElevationCommands.OfType<EntranceCommand>())
                {
                    var panel = ElevationMetadata.Panels.FirstOrDefault(p => p.Number == entranceCommand.StartPanel);
                    if (panel != null)
                    {
                        bool containsTransomHeader = panel.Horizontals
                            .Any(h =>
                                h.HorizontalGroupId == transomHeader.HorizontalGroupId &&
                                h.X == transomHeader.X &&
                                h.Y == transomHeader.Y
                            );
                        if (containsTransomHeader)
                        {
                            var availableTransomHeaders = _appService.Job.Entrances
                                .First(e => e.Id == entranceCommand.EntranceId)
                                .DoorFrame
                                .Assemblies
                                .Where(a => a.Type == AssemblyType.TransomHeaderHead);

                            Assemblies.AddRange(availableTransomHeaders);
                            break;
                        }
                    }
                }
            }

            // When no option is found, SelectedAssembly keeps its earlier value; CanSave still
            // returns false because Assemblies is empty.
            if (Assemblies.Count > 0)
            {
                // Select first assembly by default
                SelectedAssembly = Assemblies.FirstOrDefault();
            }

            // New Assembly is enabled only for types whose options come from the framing system;
            // this branch never enables it for door jamb or header types.
            if (firstElementType == AssemblyType.Rail
                || firstElementType == AssemblyType.Fitting
                || firstElementType == AssemblyType.Spacer
                || firstElementType == AssemblyType.Sill
                || firstElementType == AssemblyType.Glazing
                || firstElementType == AssemblyType.HStiffener
            )
            {
                // Enable this button
                IsEnabledNewAssemblyType = true;
            }
        }
        else
        {
            // An empty selection turns off New Assembly.
            IsEnabledNewAssemblyType = false;
        }
    }

    private DelegateCommand _saveCommand;
    /// <summary>
    /// Created on first access, with CanSave as its guard; the selection handler calls
    /// RaiseCanExecuteChanged on it.
    /// </summary>
    public DelegateCommand SaveCommand
    {
        get
        {
            if (_saveCommand == null)
            {
                _saveCommand = new DelegateCommand(Save, CanSave);
            }
            return _saveCommand;
        }
    }

    /// <summary>
    /// Save is allowed only for a non-empty selection of one assembly type, with at most one
    /// element for door jamb and header types, and at least one option listed. For example, three
    /// Rails with rail options give true, while two LeftDoorJambFrameFitting verticals give false.
    /// </summary>
    private bool CanSave()
    {
        // Check if elements to update collection has any objects
        if (ElementsToUpdate.Count() == 0)
        {
            return false;
        }

        object firstElementOfSelection = ElementsToUpdate.First();
        var type = GetType(firstElementOfSelection);

        // Check if other types are included in the element selection for alt assby update
        bool containsAnyOtherAssemblyTypes = ElementsToUpdate.Any(eu => GetType(eu) != type);
        if (containsAnyOtherAssemblyTypes)
        {
            return false;
        }

        // Check if the selected element type is not part of a list that can be bulk
        // updated
        if (type == AssemblyType.LeftDoorJambFrameFitting
            || type == AssemblyType.RightDoorJambFrameFitting
            || type == AssemblyType.DoorHeaderHead
            || type == AssemblyType.TransomHeaderHead
        )
        {
            if (ElementsToUpdate.Count > 1)
            {
                return false;
            }
        }

        if (Assemblies.Count() > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Objects that are neither MetaHorizontal nor MetaVertical map to Unknown, so a selection made
    /// only of such objects counts as a single type.
    /// </summary>
    private AssemblyType GetType(object element)
    {
        if (element is MetaHorizontal horizontal)
        {
            return horizontal.Assembly.Type;
        }
        else if (element is MetaVertical vertical)
        {
            return vertical.Assembly.Type;
        }

        return AssemblyType.Unknown;
    }

    /// <summary>
    /// async void: every exception, including the guard throws below, is caught in this method and
    /// shown as a toast, so none reach the caller.
    /// </summary>
    private async void Save()
    {
        try
        {
            if (ActiveElevation == null)
            {
                return;
            }

            // Update model for selections
            var commands = new List<UpdateAssemblyCommand>();

            // CanSave has already made sure the selection is non-empty and of one type, so the
            // first element's type applies to every command.
            object firstElementOfSelection = ElementsToUpdate.First();
            var type = GetType(firstElementOfSelection);

            foreach (var element in ElementsToUpdate)
            {
                // Every command points at the same chosen assembly; SelectedAssembly must be set
                // when Save runs.
                var command = new UpdateAssemblyCommand
                {
                    Type = type,
                    AssemblyId = SelectedAssembly.Id,
                };

                // A vertical's column is its VerticalNumber, replaced by the entrance's start
                // panel below when it is a door jamb.
                if (element is MetaVertical vertical)
                {
                    if (vertical.ParentCommandId == null)
                    {
                        throw new NullReferenceException("Missing vertical configuration data.");
                    }

                    command.ParentCommandId = vertical.ParentCommandId;
                    command.MetaColumnNumber = vertical.VerticalNumber;

                    // Check if the vertical represents a door entrance
                    if(vertical.IsPartOfEntrance)
                    {
                        if (vertical.Entrance == null)
                        {
                            throw new NullReferenceException("Missing Entrance data");
                        }

                        // Set the meta column number to the door starting panel number,
                        // since this vertical represents the start, middle, or end of the door frame
                        if (type == AssemblyType.LeftDoorJambFrameFitting)
                        {
                            command.MetaColumnNumber = vertical.Entrance.PanelNumber;
                        }
                        else if (type == AssemblyType.RightDoorJambFrameFitting)
                        {
                            // A door frame assembly only specifies the panel of the left door jamb,
                            // so the right door jamb also uses the starting panel number.
                            // This information is important for DXF properties (i.e. for OMG linking assemblies)
                            command.MetaColumnNumber = vertical.Entrance.PanelNumber;
                        }
                    }
                }

                // A horizontal's column is its start panel's number; its HorizontalIndex is worked
                // out from the job's cached metadata for this elevation.
                if (element is MetaHorizontal horizontal)
                {
                    if(horizontal.ParentCommandId == null || horizontal.StartPanel == null)
                    {
                        throw new NullReferenceException("Missing horizontal configuration data when assigning horizontal assembly.");
                    }

                    command.MetaColumnNumber = horizontal.StartPanel.Number;
                    command.ParentCommandId = horizontal.ParentCommandId;

                    // Use metadata to figure out horizontal index
                    if(_appService.JobDataCache == null || _appService.JobDataCache.Elevations[ActiveElevation.Id] == null)
                    {
                        throw new NullReferenceException("Missing job cache metadata when assigning horizontal assembly.");
                    }

                    ElevationDataCache cache = _appService.JobDataCache.Elevations[ActiveElevation.Id];
                    if(cache.Metadata == null)
                    {
                        throw new NullReferenceException("Missing cached active elevation metadata when assigning horizontal assembly.");
                    }

                    // Find panel using start panel
                    MetaPanel panel = cache.Metadata.Panels.FirstOrDefault(p => p.Number == horizontal.StartPanel.Number);
                    if(panel == null)
                    {
                        throw new NullReferenceException("Error accessing panel data when assigning horizontal assembly.");
                    }

                    // Now find horizontal within panel using parent command Id and position
                    MetaHorizontal panelHorizontal = panel.Horizontals.FirstOrDefault(x => horizontal.ParentCommandId == x.ParentCommandId && x.X == horizontal.X && x.Y == horizontal.Y);
                    if (panelHorizontal == null)
                    {
                        throw new NullReferenceException("Error with assigning alternate horizontal assembly index.");
                    }

                    int newHorizontalNumber = panel.Horizontals.IndexOf(panelHorizontal);
                    command.HorizontalIndex = newHorizontalNumber;

                    // If the current selection element is a door header, set the
                    // meta column number to the starting panel of the door entrance
                    // this door header belongs to
                    if(type == AssemblyType.DoorHeaderHead || type == AssemblyType.TransomHeaderHead)
                    {
                        foreach(var entranceCommand in ActiveElevation.ElevationCommands.OfType<EntranceCommand>())
                        {
                            // If the entrance's start panel contains the door header, set the meta column number
                            // to that panel number. This is important for OMG DXF assembly file linking.
                            var entrancePanel = cache.Metadata.Panels.FirstOrDefault(p => p.Number == entranceCommand.StartPanel);
                            bool containsDoorHeader = entrancePanel != null && entrancePanel.Horizontals
                                .Any(h =>
                                    h.HorizontalGroupId == horizontal.HorizontalGroupId &&
                                    h.X == horizontal.X &&
                                    h.Y == horizontal.Y
                                );
                            if (containsDoorHeader)
                            {
                                command.MetaColumnNumber = entranceCommand.StartPanel;
                                break;
                            }
                        }
                    }
                }

                commands.Add(command);
            }

            // Update underlying elevation commands for assembly assignment AND
            // update assembly for selection view model
            ActiveElevation.Model.Commands.AddRange(commands);
            commands.ForEach(ec => ActiveElevation.ElevationCommands.Add(ec));

            // Save the job state and update our local cache
            await ExecuteAsyncAction(async () =>
            {
                await _appService.ProcessElevation(ActiveElevation.Model);
                await apiClient.JobPatchClient.UpdateJob(_appService.Job);

                // Trigger recalculation of part list changes
                cpa.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
            });

            // After a successful save the region goes back to AssemblyToolTabView and both buttons
            // are turned off.
            RegionManager.RequestNavigate("AssemblyToolTabRegion", nameof(AssemblyToolTabView));

            IsEnabledSaveCommand = false;
            IsEnabledNewAssemblyType = false;
        }
        catch (Exception ex)
        {
            // Errors are both shown to the user and logged.
            QuickToaster?.ShowError($"Error saving assembly assignment: {ex.Message}");
            _errorLogger.Catch(ex, true);
        }

    }

    private DelegateCommand _cancelCommand;
    public DelegateCommand CancelCommand
    {
        get
        {
            if (_cancelCommand == null)
            {
                _cancelCommand = new DelegateCommand(Cancel);
            }
            return _cancelCommand;
        }
    }

    /// <summary>
    /// Publishes a request to turn off assembly highlighting, then returns the region to
    /// AssemblyToolTabView; OnActiveElevationChanged also uses this method.
    /// </summary>
    private void Cancel()
    {
        try
        {
            // Remove highlight
            cpa.GetEvent<HighlightAssemblyElementsEvent>().Publish(new HighlightAssemblyEventArgs { Highlight = false });

            RegionManager.RequestNavigate("AssemblyToolTabRegion", nameof(AssemblyToolTabView));

            IsEnabledSaveCommand = false;
            IsEnabledNewAssemblyType = false;
        }
        catch (Exception ex)
        {
            QuickToaster?.ShowError($"Error canceling assembly assignment: {ex.Message}");
            _errorLogger.Catch(ex, true);
        }

    }

    private DelegateCommand _newAssemblyCommand;
    public DelegateCommand NewAssemblyCommand
    {
        get
        {
            if (_newAssemblyCommand == null)
            {
                _newAssemblyCommand = new DelegateCommand(NewAssembly);
            }
            return _newAssemblyCommand;
        }
    }

    /// <summary>
    /// Checks job, elevation, frame id and window manager before anything opens; each missing one
    /// throws and is reported in the catch block.
    /// </summary>
    private void NewAssembly()
    {
        try
        {
            Job job = _appService.Job;
            var elevation = ActiveElevation;

            if (job == null)
            {
                throw new NullReferenceException($"{nameof(job)} is null. Cannot open new assembly menu.");
            }

            if (elevation == null)
            {
                throw new NullReferenceException($"Elevation is null. Cannot open new assembly menu.");
            }

            if (elevation.Model.FrameId == null)
            {
                throw new NullReferenceException($"Elevation frame ID is null. Cannot open new assembly menu.");
            }

            if (WindowManager == null)
            {
                throw new NullReferenceException($"{nameof(WindowManager)} is null. Cannot open new assembly menu.");
            }

            // Only the first selected element decides the assembly type; an empty selection warns
            // and leaves the buttons as they are.
            object firstElementOfSelection = ElementsToUpdate.FirstOrDefault();
            if (firstElementOfSelection == null)
            {
                Toaster.ShowWarning("No elements in drawing selected.");
                return;
            }

            // If the first element is neither horizontal nor vertical, no dialog opens, yet both
            // buttons are still turned off below.
            if (firstElementOfSelection != null && firstElementOfSelection is MetaHorizontal)
            {
                var metaHorizontal = (MetaHorizontal)firstElementOfSelection;
                OpenAssemblyWindow(metaHorizontal.Assembly.Type);
            }

            if (firstElementOfSelection != null && firstElementOfSelection is MetaVertical)
            {
                var metaVertical = (MetaVertical)firstElementOfSelection;
                OpenAssemblyWindow(metaVertical.Assembly.Type);
            }

            IsEnabledSaveCommand = false;
            IsEnabledNewAssemblyType = false;
        }
        catch (Exception ex)
        {
            QuickToaster?.ShowError($"Error creating new assembly: {ex.Message}");
            _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// async void, like Save: parts are loaded from the data cache for the job's vendor and
    /// dataset, and every failure ends in the catch block.
    /// </summary>
    public async void OpenAssemblyWindow(AssemblyType type)
    {
        try
        {
            // Open the framing system assembly detail view
            Job job = _appService.Job;
            if (job == null)
            {
                throw new InvalidOperationException("Cannot open assembly window while the job is null");
            }

            if (ActiveElevation == null)
            {
                throw new InvalidOperationException("Cannot open assembly window without an active elevation");
            }

            if (ActiveElevation.FramingSystem == null)
            {
                throw new InvalidOperationException("Cannot open assembly window for an elevation type that does not have a framing system.");
            }

            var vendorId = job.VendorId;

            // Background data call to get details
            var parts = await _dataCacheClient.GetParts(vendorId, _appService.DatasetId);

            // Instantiate view, viewmodel, and model
            var availableParts = new ObservableCollection<Part>(parts);
            // ToDictionary throws on duplicate part numbers, which ends the operation with an
            // error toast.
            var availablePartsByPartNumber = availableParts.ToDictionary(p => p.PartNumber);

            var framingSystem = new FramingSystemViewModel(ActiveElevation.FramingSystem, availablePartsByPartNumber, job.Vendor.IsMetric);
            // Builds a fresh assembly of the requested type inside a view model of the elevation's
            // framing system, using the vendor's metric setting.
            var assemblyModel = AssemblyViewModelFactory.CreateForFramingSystem(AssemblyFactory.Create(type), framingSystem, job.Vendor.IsMetric, parts);

            assemblyModel.Profile = framingSystem.Profile;

            // Set default order to 1 by default
            assemblyModel.Order = 1;

            // Stiffeners override the framing system profile with 0.5; every other type keeps the
            // profile copied above.
            if (assemblyModel.Type == AssemblyType.Stiffener)
            {
                assemblyModel.Profile = 0.5;
            }

            assemblyModel.DefaultVerticalGlassBite = framingSystem.DefaultVerticalGlassBite;
            assemblyModel.DefaultHorizontalGlassBite = framingSystem.DefaultHorizontalGlassBite;

            // Per-side glass bites start empty while the defaults come from the framing system.
            assemblyModel.GlassBiteTop = assemblyModel.GlassBiteBottom = null;
            assemblyModel.GlassBiteLeft = assemblyModel.GlassBiteRight = null;

            // The dialog opens in Create mode and lets the user invert orientation.
            var request = new FramingSystemAssemblyDetailNavigationRequest(
                vendorId: vendorId,
                assemblyDetailModel: assemblyModel,
                mode: ModificationMode.Create,
                parts: availableParts.ToList(),
                framingSystem: framingSystem,
                allowUserToInvertOrientation: true
            );

            var parameters = new NavigationParameters
            {
                {"request", request}
            };

            // A null result means no assembly was returned, and the list and selection stay as
            // they are; otherwise the options are rebuilt and the returned assembly's model is
            // selected.
            var updatedAssembly = (IFramingSystemAssemblyViewModel)WindowManager.ShowDialog(nameof(FramingSystemAssemblyDetailView), parameters);
            if (updatedAssembly != null)
            {
                UpdateAssemblies();
                SelectedAssembly = updatedAssembly.Model;
            }
        }
        catch (Exception ex)
        {
            QuickToaster?.ShowError($"Error creating new assembly: {ex.Message}");
            _errorLogger.Catch(ex, true);
        }
    }
}
