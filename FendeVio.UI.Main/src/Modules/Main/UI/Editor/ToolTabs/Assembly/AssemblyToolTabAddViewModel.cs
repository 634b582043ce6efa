using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CalvaVex.MVVM.Dialogs;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Data.Services;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly
{
    public class AssemblyToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        #region Fields

        private IAppService _appService;

        private bool _isEnabledCancelCommand = true;
        private bool _isEnabledSaveCommand = true;
        private bool _isEnabledNewAssemblyType;


        private List<UpdateAssemblyCommand>? _existingUpdateAssemblyCommands;

        private readonly IDrawingBehaviorsService _drawingBehaviorService;

        private ObservableCollection<AssemblyBase> _assemblies = [];
        private AssemblyBase _selectedAssembly;

        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
        private List<object> _elementsToUpdates = [];
        private AlternateSelectionBehavior? _selectionBehavior;
        private readonly ApiClient apiClient;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IErrorLogger _errorLogger;
        private DelegateCommand _newAssemblyCommand;

        #endregion
        #region Constructor

        public AssemblyToolTabAddViewModel(
            IAppService appService, 
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            IDrawingBehaviorsService drawingBehaviorService,
            IDataCacheClient dataCacheClient,
            ILocalUserSettingsService localUserSettingsService,
            ApiClient apiClient,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext,
            FendeVio.Core.Infrastructure.IErrorContext errorContext)
          : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _dataCacheClient = dataCacheClient;
            _appService = appService;
            _drawingBehaviorService = drawingBehaviorService;
            this.apiClient = apiClient;
            _errorLogger = errorLogger;
        }

        #endregion
        #region Properties

        public IWindowManager? WindowManager { get; set; }
        public IRegionManager? RegionManager { get; set; }

        public bool IsEnabledCancelCommand
        {
            get => _isEnabledCancelCommand;
            set
            {
                SetProperty(ref _isEnabledCancelCommand, value);
            }
        }

        public bool IsEnabledSaveCommand
        {
            get => _isEnabledSaveCommand;
            set
            {
                SetProperty(ref _isEnabledSaveCommand, value);
            }
        }
        public bool IsEnabledNewAssemblyType
        {
            get => _isEnabledNewAssemblyType;
            set
            {
                SetProperty(ref _isEnabledNewAssemblyType, value);
            }
        }


        public ObservableCollection<AssemblyBase> Assemblies
        {
            get => _assemblies;
            set => SetProperty(ref _assemblies, value);
        }

        public AssemblyBase SelectedAssembly
        {
            get => _selectedAssembly;
            set
            {
                SetProperty(ref _selectedAssembly, value);
            }
        }

        public List<object> ElementsToUpdate
        {
            get => _elementsToUpdates;
            set => SetProperty(ref _elementsToUpdates, value);
        }

        #endregion

        #region Overriden from base

        /// <summary>
        /// All three buttons are disabled for the duration of an async action, such as the save in
        /// Save. Afterwards they are all re-enabled, including "New...", whatever the selection is.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledCancelCommand = false;
            IsEnabledSaveCommand = false;
            IsEnabledNewAssemblyType = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledSaveCommand = true;
            IsEnabledCancelCommand = true;
            IsEnabledNewAssemblyType = true;
        }

        #endregion

      
            #region IModalNavigationContentViewModel members
            public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        #endregion

        #region Overrides


        /// <summary>
        /// _selectionBehavior is only set in OnNavigatedTo, so deactivating before any navigation
        /// would dereference null here.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            _selectionBehavior.SelectedEntitiesChanged -= _selectionBehavior_SelectedEntitiesChanged;
            _drawingBehaviorService.RemoveAll();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            HintMessage = "Left click to select element(s) to update assembly";
            Activate();

            // The assignments already made on this elevation drive the highlighting.
            // Horizontal-type commands highlight by panel number, while vertical-type commands
            // also need the parent command, because vertical numbers repeat across configurations.
            _existingUpdateAssemblyCommands = ActiveElevation.ElevationCommands.OfType<UpdateAssemblyCommand>().ToList();
            List<int> panelsToHighlight = [];  // these are the metapanels not meta columns
            List<AssemblySelection> highlightedVerticalsMaybe = [];

            foreach (UpdateAssemblyCommand uac in _existingUpdateAssemblyCommands)
            {
                if (uac.Type == AssemblyType.ExtentionMember || uac.Type == AssemblyType.TransomHead || uac.Type == AssemblyType.TransomJamb)
                    panelsToHighlight.Add(uac.MetaColumnNumber);
                if (uac.Type == AssemblyType.Vertical || uac.Type == AssemblyType.LeftJamb || uac.Type == AssemblyType.RightJamb)
                    highlightedVerticalsMaybe.Add(new AssemblySelection
                    {
                        PanelNumber = uac.MetaColumnNumber,
                        ParentCommandId = uac.ParentCommandId
                    });
            }


            // A fresh behavior is created on every navigation, and RemoveAll drops any earlier one
            // before it is added. Deactivate unsubscribes the same instance, so Deactivate must
            // only run after OnNavigatedTo has set it.
            _selectionBehavior = new AlternateSelectionBehavior();
            _selectionBehavior.SelectedEntitiesChanged += _selectionBehavior_SelectedEntitiesChanged;
            _drawingBehaviorService.RemoveAll();
            _drawingBehaviorService.AddBehavior(_selectionBehavior);
            _selectionBehavior.HighlightSelectableEntities(panelsToHighlight, highlightedVerticalsMaybe);

            // Cleared after the behavior is installed, so a tab re-entered from a previous
            // selection starts with no elements and no choices.
            ElementsToUpdate.Clear();
            Assemblies.Clear();
        }


        #endregion

        #region Event handlers

        private void _selectionBehavior_SelectedEntitiesChanged(object sender, AlternateSelectionEventArgs e)
        {
            // The selection replaces the list instead of merging with it. Then the choices are
            // rebuilt, and the Save button re-queries CanSave because its result depends on both
            // lists.
            ElementsToUpdate = e.SelectedObjects;
            UpdateAssemblies();
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only an active tab navigates away, so a cancel request while inactive does nothing.
        /// </summary>
        public void CancelSelection()
        {
            if (IsActive)
            {
                Reset();
            }
        }

        #endregion

        #region Private methods

        private void Reset()
        {
            RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");
        }

        /// <summary>
        /// Switching elevations leaves the tab, because the selection and highlighted elements
        /// belong to the previous elevation.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper? elevationWrapper)
        {
            Cancel();
        }

        /// <summary>
        /// Rebuilds the assembly dropdown for the current selection. Every selected element must
        /// resolve to the same AssemblyType; a mixed selection leaves the list empty. Door-related
        /// types draw from the entrance's door frame, while shape-based types draw from the
        /// elevation's framing system.
        /// </summary>
        private void UpdateAssemblies()
        {
            if (ActiveElevation == null || ElevationMetadata == null || _appService == null)
                return;

            Assemblies.Clear();
            // List of 1 and only 1 element type can be selected in the drawing for updating
            if (ElementsToUpdate.Count > 0)
            {
                var firstElement = ElementsToUpdate.First();
                var firstElementType = GetType(firstElement);
                
                // Check that only 1 type of assembly can be selected
                if (ElementsToUpdate.Any(eu => GetType(eu) != firstElementType))
                {
                    IsEnabledNewAssemblyType = false;
                    Assemblies.Clear();
                    return;
                }
                IsEnabledSaveCommand = true;
                
                // Ensure the framing system exists and has assemblies before trying to access them
                if (UsesFramingSystemAssemblies(firstElementType)
                    && ActiveElevation?.FramingSystem?.Assemblies == null)
                {
                    ClearAssemblySelection();
                    return;
                }

                if (firstElementType == AssemblyType.LeftDoorJamb)
                {
                    if (firstElement is not MetaVertical leftDoorJamb || leftDoorJamb.Entrance == null || _appService.Job == null)
                    {
                        ClearAssemblySelection();
                        return;
                    }

                    // First() throws if no entrance command starts at the jamb's entrance panel,
                    // or if the job has no entrance with that id. Nothing here catches that, so it
                    // propagates to the selection event raiser.
                    var entCmd = ActiveElevation.ElevationCommands.OfType<EntranceCommand>().First(ec => ec.StartPanel == leftDoorJamb.Entrance.PanelNumber);
                    var entrance = _appService.Job.Entrances.First(e => e.Id == entCmd.EntranceId);

                    if (entrance.DoorFrame == null)
                    {
                        ClearAssemblySelection();
                        return;
                    }

                    // These are cached IxbeFen assembly objects that must have been retrieved
                    var leftDoorJambs = entrance.DoorFrame.Assemblies.Where(a => a.Type == AssemblyType.LeftDoorJamb);
                    Assemblies.AddRange(leftDoorJambs);

                    // Try adding any framing system assemblies of specific type. They won't be there if they weren't retrieved on
                    // the associated metadata->framingsystem when the job opened or assembly was added.
                    AddFramingFillers(AssemblyType.Opener);
                }
                else if (firstElementType == AssemblyType.RightDoorJamb)
                {
                    if (firstElement is not MetaVertical rightDoorJamb || rightDoorJamb.Entrance == null || _appService.Job == null)
                    {
                        ClearAssemblySelection();
                        return;
                    }

                    var entCmd = ActiveElevation.ElevationCommands.OfType<EntranceCommand>().First(ec => ec.StartPanel == rightDoorJamb.Entrance.PanelNumber);
                    var entrance = _appService.Job.Entrances.First(e => e.Id == entCmd.EntranceId);

                    if (entrance.DoorFrame == null)
                    {
                        ClearAssemblySelection();
                        return;
                    }

                    // These are cached IxbeFen assembly objects that must have been retrieved
                    var rightDoorJambs = entrance.DoorFrame.Assemblies.Where(a => a.Type == AssemblyType.RightDoorJamb);
                    Assemblies.AddRange(rightDoorJambs);

                    // Try adding any framing system assemblies of specific type. They won't be there if they weren't retrieved on
                    // the associated metadata->framingsystem when the job opened or assembly was added.
                    AddFramingFillers(AssemblyType.Closer);
                }
                else if (firstElementType == AssemblyType.ExtentionMember)
                {
                    var horizontals = ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.ExtentionMember);
                    Assemblies.AddRange(horizontals);
                }
                else if (firstElementType == AssemblyType.TransomHead)
                {
                    var transomHeads = ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.TransomHead);
                    Assemblies.AddRange(transomHeads);
                }
                else if (firstElementType == AssemblyType.TransomJamb)
                {
                    var transomJambs = ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.TransomJamb);
                    Assemblies.AddRange(transomJambs);
                }
                else if (firstElementType == AssemblyType.LeftJamb)
                {
                    var jambs = ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.LeftJamb);
                    Assemblies.AddRange(jambs);
                }
                else if (firstElementType == AssemblyType.Vertical)
                {
                    var mullions = ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.Vertical);
                    Assemblies.AddRange(mullions);
                }
                else if (firstElementType == AssemblyType.RightJamb)
                {
                    var rightJambs = ActiveElevation.FramingSystem.Assemblies.Where(a => a.Type == AssemblyType.RightJamb);
                    Assemblies.AddRange(rightJambs);
                }
                else if (firstElementType == AssemblyType.DoorHeader)
                {
                    if (firstElement is not MetaHorizontal doorHeader || _appService.Job == null)
                    {
                        ClearAssemblySelection();
                        return;
                    }

                    // find our entrance that ties into the header. It could have horizontals added to it at which time we need to know which is the correct
                    // drawn Entrance. That is what the MetaHorizontal info is for.
                    foreach (var entCmd in ActiveElevation.ElevationCommands.OfType<EntranceCommand>())
                    {
                        var panel = ElevationMetadata.Panels.FirstOrDefault(p => p.Number == entCmd.StartPanel);
                        if (panel != null)
                        {
                            bool foundPosition = panel.Horizontals.Any(h => h.HorizontalGroupId == doorHeader.HorizontalGroupId &&
                                h.X == doorHeader.X && h.Y == doorHeader.Y);
                            if (foundPosition)
                            {
                                // Door Frame *must* exist if the element is a door header or transom
                                var entrance = _appService.Job.Entrances.First(e => e.Id == entCmd.EntranceId); // we have to retrieve the entities because we are the ones responsible for saving them too. Even if we don't
                                                                                                                // change the DoorFrame we still save the entities.
                                if (entrance.DoorFrame == null)
                                {
                                    ClearAssemblySelection();
                                    return;
                                }

                                // These are cached IxbeFen assembly objects that must have been retrieved
                                var presetAssemblies  = entrance.DoorFrame.Assemblies.Where(a => a.Type == AssemblyType.DoorHeader);
                                Assemblies.AddRange(presetAssemblies);
                                break;
                            }
                        }
                    }
                }
                else if (firstElementType == AssemblyType.TransomHeader)
                {
                    if (firstElement is not MetaHorizontal transomHeader || _appService.Job == null)
                    {
                        ClearAssemblySelection();
                        return;
                    }

                    // find our entrance that ties into the header. It could have horizontals added to it at which time we need to know which is the correct
                    // drawn Entrance. That is what the MetaHorizontal info is for.
                    foreach (var entCmd in ActiveElevation.ElevationCommands.OfType<EntranceCommand>())
                    {
                        var panel = ElevationMetadata.Panels.FirstOrDefault(p => p.Number == entCmd.StartPanel);
                        if (panel != null)
                        {
                            bool foundPosition = panel.Horizontals.Any(h => h.HorizontalGroupId == transomHeader.HorizontalGroupId &&
                                h.X == transomHeader.X && h.Y == transomHeader.Y);
                            if (foundPosition)
                            {
                                // Door Frame *must* exist if the element is a door header or transom
                                var entrance = _appService.Job.Entrances.First(e => e.Id == entCmd.EntranceId); // we have to retrieve the entities because we are the ones responsible for saving them too. Even if we don't
                                                                                                                // change the DoorFrame we still save the entities.
                                if (entrance.DoorFrame == null)
                                {
                                    ClearAssemblySelection();
                                    return;
                                }

                                // These are cached IxbeFen assembly objects that must have been retrieved
                                var presetAssemblies = entrance.DoorFrame.Assemblies.Where(a => a.Type == AssemblyType.TransomHeader);
                                Assemblies.AddRange(presetAssemblies);
                                break;
                            }
                        }
                    }
                }

                // The first choice is preselected. With an empty list, the previous
                // SelectedAssembly is kept, but CanSave still blocks saving.
                if (Assemblies.Count > 0)
                    SelectedAssembly = Assemblies.FirstOrDefault();

                // Any of the metal framing assemblies that are based on shape (not full door space) will get the New... option on the dropdown
                if (firstElementType == AssemblyType.ExtentionMember || firstElementType == AssemblyType.TransomHead
                    || firstElementType == AssemblyType.TransomJamb || firstElementType == AssemblyType.LeftJamb
                    || firstElementType == AssemblyType.RightJamb || firstElementType == AssemblyType.Vertical)
                {
                    IsEnabledNewAssemblyType = true;
                }
            }
            else
                IsEnabledNewAssemblyType = false;
        }

        /// <summary>
        /// These are the types whose choices come straight from the elevation's framing system,
        /// rather than from an entrance's door frame.
        /// </summary>
        private static bool UsesFramingSystemAssemblies(AssemblyType assemblyType)
        {
            return assemblyType is AssemblyType.ExtentionMember
                or AssemblyType.Vertical
                or AssemblyType.RightJamb
                or AssemblyType.TransomHead
                or AssemblyType.TransomJamb
                or AssemblyType.LeftJamb;
        }

        private void ClearAssemblySelection()
        {
            Assemblies.Clear();
            IsEnabledSaveCommand = false;
        }

        public DelegateCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new DelegateCommand(
                    Save,
                    CanSave));
            }
        }

        /// <summary>
        /// Save is allowed only for a non-empty, single-type selection that has at least one
        /// assembly to choose from. Door-frame preset types also require exactly one element,
        /// because each preset belongs to a single entrance.
        /// </summary>
        private bool CanSave()
        {
            if (ElementsToUpdate.Count() == 0)
              return false;
                            
            var firstElement = ElementsToUpdate.First();
            var firstElementType = GetType(firstElement);

            if (ElementsToUpdate.Any(eu => GetType(eu) != firstElementType)) // already handled by selectelements
                return false;

            // can't add multiple preset assemblies, these do not exist if their type has not been marked as a preset/auto assigned assembly
            if (firstElementType == AssemblyType.LeftDoorJamb || 
                firstElementType == AssemblyType.RightDoorJamb ||
                firstElementType == AssemblyType.DoorHeader ||
                firstElementType == AssemblyType.TransomHeader)
            {
                if (ElementsToUpdate.Count() > 1)
                    return false;
            }

            if (Assemblies.Count() > 0)
                return true;

            return false;
        }

        /// <summary>
        /// A missing framing system adds nothing instead of failing, so door jambs still list their
        /// door-frame assemblies.
        /// </summary>
        private void AddFramingFillers(AssemblyType fillerType)
        {
            if (ActiveElevation?.FramingSystem == null)
                return;

            Assemblies.AddRange(ActiveElevation.FramingSystem.Assemblies.Where(assembly => assembly.Type == fillerType));
        }

        /// <summary>
        /// Returns NotSet for anything that is not a meta vertical or horizontal. If the selection
        /// is all such objects, it counts as one type with no choices. Assembly must be non-null on
        /// the meta element.
        /// </summary>
        private AssemblyType GetType(object element)
        {
            // Horizontal (transoms) and open-closers only.
            if (element is MetaHorizontal)
            {
                return ((MetaHorizontal)element).Assembly.Type;
            }
            if (element is MetaVertical)
            {
                return ((MetaVertical)element).Assembly.Type;
            }
            return AssemblyType.NotSet;
        }

        /// <summary>
        /// This is async void, so the catch below is the only place that sees failures. That
        /// includes the NullReferenceExceptions thrown for missing vertical, horizontal, entrance
        /// or cache data. Any such throw aborts the whole batch before anything is added to the
        /// model.
        /// </summary>
        private async void Save()
        {
          try
          {
            if (ActiveElevation == null)
              return;

            List<UpdateAssemblyCommand> updateAssemblyCommands = [];

            // First() relies on CanSave, which only allows Save when at least one element is
            // selected.
            var firstElement = ElementsToUpdate.First();
            var firstElementType = GetType(firstElement);

            foreach (var element in ElementsToUpdate)
            {
                var type = AssemblyBase.IsFramingSystemFiller(SelectedAssembly.Type) ? SelectedAssembly.Type : firstElementType;

                var updateEvtCmd = new UpdateAssemblyCommand
                {
                    Type = type,
                    AssemblyId = SelectedAssembly.Id,  // calc type doesn't really matter
                };


                if (element is MetaVertical mCol)
                {
                    if (mCol.ParentCommandId == null)
                        throw new NullReferenceException("Missing vertical configuration data.");

                    updateEvtCmd.ParentCommandId = mCol.ParentCommandId;
                    updateEvtCmd.MetaColumnNumber = mCol.VerticalNumber;

                    // We are deliberately trying to ensure that entrances are using their ordinal panel not necessarily a meta number, nor a meta number separated by multi-select prompt
                    // the expected ordinal panel number should still be in the metadata once all the entrance pieces are retrieved by the calculation. The meta metadata is purely a render
                    // time figure.
                    if (mCol.IsPartOfEntrance)
                    {
                        if (mCol.Entrance == null)
                            throw new NullReferenceException("Missing Entrance data");

                        // Door jambs and fillers are keyed by the entrance's ordinal panel, not by
                        // the render-time vertical number. This way the command still matches
                        // after the calculation rebuilds the metadata from the entrance pieces.
                        if (firstElementType == AssemblyType.LeftDoorJamb || firstElementType == AssemblyType.RightDoorJamb || AssemblyBase.IsFramingSystemFiller(type))
                            updateEvtCmd.MetaColumnNumber = mCol.Entrance.PanelNumber;
                    }
                }

                if (element is MetaHorizontal mHoriz)
                {
                    // All non preset assemblies will have non-group horizontals in metadata
                    //  we need to be sure to get the right cached version and that of a preset type

                    if (mHoriz.ParentCommandId == null || mHoriz.StartPanel == null)
                        throw new NullReferenceException("Missing horizontal configuration data when assigning horizontal assembly.");

                    // Only np start panel matters for future ordering of preset horizontals and typing framing system assignments
                    updateEvtCmd.MetaColumnNumber = mHoriz.StartPanel.Number;
                    updateEvtCmd.ParentCommandId = mHoriz.ParentCommandId;

                    // The cache indexer is evaluated before the null test. A dictionary-style
                    // cache without an entry for this elevation would throw there rather than
                    // reach the NullReferenceException message.
                    if (_appService.JobDataCache == null || _appService.JobDataCache.Elevations[ActiveElevation.Id] == null)
                        throw new NullReferenceException("Missing job cache metadata when assigning horizontal assembly.");

                    ElevationDataCache ec = _appService.JobDataCache.Elevations[ActiveElevation.Id];
                    if (ec.Metadata == null)
                        throw new NullReferenceException("Missing cached active elevation metadata when assigning horizontal assembly.");

                    var startPanel = ec.Metadata.Panels.FirstOrDefault(p => p.Number == mHoriz.StartPanel.Number);
                    if (startPanel == null)
                        throw new NullReferenceException("Error accessing panel data when assigning horizontal assembly.");

                    var existingHoriz = startPanel.Horizontals
                        .FirstOrDefault(x => mHoriz.ParentCommandId == x.ParentCommandId && x.X == mHoriz.X && x.Y == mHoriz.Y);
                    if (existingHoriz == null)
                        throw new NullReferenceException("Error with assigning alternate horizontal assembly index.");

                    // The command stores the horizontal's position among the start panel's
                    // horizontals in the cached metadata. The match is on ParentCommandId and the
                    // horizontal's X/Y position. IndexOf cannot return -1
                    // here because existingHoriz came from the same list.
                    var horizontalIndex = startPanel.Horizontals
                            .IndexOf(existingHoriz);

                    updateEvtCmd.HorizontalIndex = horizontalIndex;

                    // For door and transom headers, the panel number is set only when a horizontal
                    // at the same group and X/Y exists in the start panel. Without that match,
                    // MetaColumnNumber keeps the start panel number set above.
                    if (firstElementType == AssemblyType.DoorHeader || firstElementType == AssemblyType.TransomHeader)
                    { 
                        // If we replaced an entrance horizontal, when the drawing commands execute again that element will no longer exist and throw it of.
                        // You will hit an exception instead of article error. This ensures when we place a horizontal assembly we know it corresponds
                        // to a real entrance horizontal, not one that doesn't exist.
                        foreach (var entCmd in ActiveElevation.ElevationCommands.OfType<EntranceCommand>())
                        {
                            bool foundPosition = startPanel.Horizontals.Any(h => h.HorizontalGroupId == mHoriz.HorizontalGroupId &&
                                                    h.X == mHoriz.X && h.Y == mHoriz.Y);
                            if (foundPosition)
                            {
                                updateEvtCmd.MetaColumnNumber = startPanel.Number;
                                break;
                            }
                        }
                    }
                }

                updateAssemblyCommands.Add(updateEvtCmd);


            }

            // Add new commands to the model.
            ActiveElevation.Model.Commands.AddRange(updateAssemblyCommands);
            updateAssemblyCommands.ForEach(ec =>
            {
                ActiveElevation.ElevationCommands.Add(ec);
            });

            // Processor will save the elevation and update job elevation id for us
            await ExecuteAsyncAction(async () =>
            {
                await _appService.ProcessElevation(ActiveElevation.Model);
                await apiClient.JobPatchClient.UpdateJob(_appService.Job!);
                _appService.NotifyActiveElevationContentChanged();
            });

            // Done assigning assemblies. Go back to base level tab.
            RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");

            IsEnabledSaveCommand = false; // This prevents saving again without changes being made
            IsEnabledNewAssemblyType = false;
          }
          catch (Exception ex)
          {
            QuickToaster?.ShowError("Error saving assembly assignment: " + ex.Message);
            _errorLogger.Catch(ex, true);
          }
        }

        /// <summary>
        /// Navigate back without saving
        /// </summary>
        public DelegateCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

            }
        }

        private void Cancel()
        {
            try
            {
                // Leave assembly tool tab
                RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabView");

                IsEnabledSaveCommand = false; // This prevents saving again without changes being made
                IsEnabledNewAssemblyType = false;
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error canceling assembly assignment: " + ex.Message);
                _errorLogger.Catch(ex, true);
            }
        }

        public DelegateCommand NewAssemblyCommand
        {
            get
            {
                return _newAssemblyCommand ?? (_newAssemblyCommand = new DelegateCommand(NewAssembly));
            }
        }

        /// <summary>
        /// All preconditions are checked before the selection is read, so with no job, elevation,
        /// frame id or window manager, the user gets an error toast instead of the dialog. The
        /// buttons are disabled afterwards even when the dialog was cancelled.
        /// </summary>
        private void NewAssembly()
        {
          try
          {
            var job = _appService.Job;
            var elevation = ActiveElevation;

            if (job == null)
              throw new NullReferenceException("job is null. Cannot open new assembly menu.");
            if (elevation == null)
              throw new NullReferenceException("Elevation is null. Cannot open new assembly menu.");
            if (elevation.Model.FrameId == null)
              throw new NullReferenceException("Elevation frame ID is null. Cannot open new assembly menu.");
            if (WindowManager == null)
              throw new NullReferenceException("WindowManager is null. Cannot open new assembly menu.");

            // Face element is returned if assigned with mouse. A meta item is returned if just selecting highlighted ones.
            object? firstElement = ElementsToUpdate.FirstOrDefault();
            if (firstElement == null)
            {
                Toaster.ShowWarning("No elements in drawing selected.");
                return;
            }
            if (firstElement != null && firstElement is MetaHorizontal)
            {
                var mdH = (MetaHorizontal)firstElement;
                OpenAssemblyWindow(mdH.Assembly.Type);
            }
            if (firstElement != null && firstElement is MetaVertical)
            {
                var mdV = (MetaVertical)firstElement;
                OpenAssemblyWindow(mdV.Assembly.Type);
            }
            IsEnabledSaveCommand = false; // This prevents saving again without changes being made
            IsEnabledNewAssemblyType = false;
          }
          catch (Exception ex)
          {
              QuickToaster?.ShowError("Error creating new assembly: " + ex.Message);
              _errorLogger.Catch(ex, true);
          }
        }

        /// <summary>
        /// This is async void, so it catches its own exceptions: they are not seen by
        /// NewAssembly's try/catch once the method has awaited.
        /// </summary>
        public async void OpenAssemblyWindow(AssemblyType type)
        {
          try
          {
            var job = _appService.Job ?? throw new InvalidOperationException("Cannot open assembly window while the job is null");
            if (ActiveElevation == null)
                throw new InvalidOperationException("Cannot open assembly window without an active elevation");
            if (ActiveElevation.FramingSystem == null)
                throw new InvalidOperationException("Cannot open assembly window for an elevation type that does not have a framing system.");

            var vendorId = job.VendorId;

            var parts = await _dataCacheClient.GetParts(vendorId, _appService.DatasetId);

            var sortedParts = new ObservableCollection<Part>(parts);

            // ToDictionary throws on a repeated part number, so the vendor's parts for this
            // dataset must have unique part numbers.
            var dup = sortedParts.ToDictionary(x => x.PartNumber);

            var fsvm = new FramingSystemViewModel(ActiveElevation.FramingSystem, dup, job.Vendor.IsMetric);

            var asvm = AssemblyViewModelFactory.CreateForFramingSystem(AssemblyFactory.Create(type), fsvm, job.Vendor.IsMetric, parts);
            asvm.Profile = fsvm.Profile;
            asvm.Order = 1;
            // A door closure gets a fixed profile of 0.5 in place of the framing system's profile.
            if (asvm.Type == AssemblyType.DoorClosure)
            {
                asvm.Profile = .5;
            }
            asvm.DefaultVerticalGlassBite = fsvm.DefaultVerticalGlassBite;
            asvm.DefaultHorizontalGlassBite = fsvm.DefaultHorizontalGlassBite;
            // Per-side glass bites are cleared so that the new assembly starts from the framing
            // system's default vertical and horizontal bites.
            asvm.GlassBiteBottom = asvm.GlassBiteTop = asvm.GlassBiteRight = asvm.GlassBiteLeft = null;

            var req = new FramingSystemAssemblyDetailNavigationRequest(vendorId, asvm, ModificationMode.Create, [.. sortedParts], fsvm, true);

            var parameters = new NavigationParameters
            {
                { "request", req }
            };

            // A non-null result means the dialog saved an assembly into the framing system. The
            // list is rebuilt from the current selection before the new one is selected, so it is
            // in Assemblies when the type matches.
            var result = WindowManager.ShowDialog("FramingSystemAssemblyDetailView", parameters) as IFramingSystemAssemblyViewModel;
            if (result != null)
            {
                UpdateAssemblies(); // The dialog closed. Update the assemblies to make sure cache is reflected.
                SelectedAssembly = result.Model; // Continue using the the result's Model. The framing system window added it.
            }
          }
          catch (Exception ex)
          {
              QuickToaster?.ShowError("Error creating new assembly: " + ex.Message);
              _errorLogger.Catch(ex, true);
          }
        }

        #endregion
    }
}
