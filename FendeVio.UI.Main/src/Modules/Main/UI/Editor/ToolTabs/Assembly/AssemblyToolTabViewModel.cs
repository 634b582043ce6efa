/*
 * Lists the active elevation's assembly update commands, each wrapped with the candidate
 * assemblies of its type, and lets the user change or delete them. Selecting an entry asks a
 * drawing behavior to highlight the matching vertical, horizontal or door-jamb metadata; the
 * behavior is registered with the drawing behaviors service on activation or on a metadata change
 * and removed on deactivation. Saving or deleting edits both the elevation model's command list
 * and the layout's ElevationCommands and rebuilds the model. It then runs ExecuteAsyncAction,
 * which reprocesses the elevation, uploads the job and notifies that the content changed. Framing
 * system changes are received only between Activate and Deactivate.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using MVVM = Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Models.Assemblies;
using Entrance = FendeVio.Models.Entrance;
using FendeVio.UI.Common.Prism;
using FendeVio.Help;
using ToastNotifications.Messages;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly
{
    /// <summary>
    /// Represents the ViewModel for the AssemblyToolTabView
    /// </summary>
    public class AssemblyToolTabViewModel : ActiveToolViewModel, IPaneModel, INavigationAware, IRegionManagerAware
    {
        #region Fields

        private IAppService _appService;
        private IEventAggregator _eventAggregator;
        private readonly ApiClient apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        /// <summary>
        /// Assigned only through SelectedAssembly, so every change of selection also updates the
        /// highlight.
        /// </summary>
        private UpdateAssemblyWrapper _selectedAssembly;
        private DelegateCommand _showAssemblyEditViewCommand;
        /// <summary>
        /// Created by InitializeAssemblyHighlighting and set back to null by
        /// CleanupAssemblyHighlighting, so it is null after deactivation until the next activation
        /// or metadata change.
        /// </summary>
        private AssemblyHighlightDrawingBehavior _assemblyHighlightBehavior;


        #endregion

        #region Properties

        /// <summary>
        /// The header of the tab
        /// </summary>
        public string Header { get; set; } = "Assembly";

        /// <summary>
        /// Gets or sets the RegionManager to use for this View
        /// </summary>
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// The Docking position of the Tab
        /// </summary>
        public DockState Position { get; set; }

        /// <summary>
        /// Bound to the add controls and toggled by the async-action overrides below.
        /// </summary>
        bool _isEnabledAddCommand = true;
        public bool IsEnabledAddCommand
        {
            get => _isEnabledAddCommand;
            set => SetProperty(ref _isEnabledAddCommand, value);
        }

        /// <summary>   
        /// Gets or sets the elements.
        /// </summary>
        ObservableCollection<UpdateAssemblyWrapper> _elements = new ObservableCollection<UpdateAssemblyWrapper>();

        /// <summary>
        /// LoadCommands rebuilds this collection in place with Clear and Add, so bindings see the
        /// new rows without the property being replaced.
        /// </summary>
        public ObservableCollection<UpdateAssemblyWrapper> Elements
        {
            get => _elements;
            set => SetProperty(ref _elements, value);
        }

        public UpdateAssemblyWrapper SelectedAssembly
        {
            get => _selectedAssembly;
            set
            {
                // SetProperty returns false when the same wrapper is set again, so reselecting the
                // current entry does not recompute highlights.
                if (SetProperty(ref _selectedAssembly, value))
                {
                    OnSelectedAssemblyChanged();
                }
            }
        }
        
        /// <summary>
        /// Handles assembly selection and triggers appropriate highlighting behavior.
        /// </summary>
        void OnSelectedAssemblyChanged()
        {
            // Highlighting needs both a behavior and a selection; a null selection, such as after
            // the grid loses focus, falls to the else branch and clears highlights.
            if (_assemblyHighlightBehavior != null && SelectedAssembly is not null)
            {
                var associatedElements = FindAssemblyElements(SelectedAssembly);
                _assemblyHighlightBehavior.HighlightAssemblyElements(associatedElements);
            }
            else
            {
                _assemblyHighlightBehavior?.ClearAssemblyHighlights();
            }
        }

        /// <summary>
        /// Finds assembly elements associated with the specified assembly wrapper.
        /// </summary>
        /// <param name="assemblyWrapper">The selected assembly wrapper</param>
        /// <returns>List of graphical elements associated with this assembly</returns>
        List<object> FindAssemblyElements(UpdateAssemblyWrapper assemblyWrapper)
        {
            // Starts empty so that callers get an empty list, never null, when metadata is missing
            // or the assembly type matches none of the branches.
            var associatedElements = new List<object>();

            if (ElevationMetadata is null)
            {
                return associatedElements;
            }

            var command = assemblyWrapper.Model;
            // Vertical types match by column: a command with MetaColumnNumber 3 highlights every
            // MetaVertical whose VerticalNumber is 3.
            if (command.Type == AssemblyType.StandardMullion || command.Type == AssemblyType.CustomCornerMullion || command.Type == AssemblyType.ScreenReveal)
            {
                // For vertical assemblies, find the corresponding MetaVertical
                var vertical = (from v in ElevationMetadata.Verticals
                                where v.VerticalNumber == command.MetaColumnNumber
                                select v).Cast<object>();
                
                associatedElements.AddRange(vertical);
            }
            else if (command.Type == AssemblyType.StandardHead || command.Type == AssemblyType.StandardSill || command.Type == AssemblyType.StandardTransom)
            {
                // For horizontal assemblies, find the corresponding MetaHorizontal
                var horizontal = (from h in ElevationMetadata.HorizontalRows.SelectMany(row => row.Horizontals)
                                  where h.ParentCommandId == command.ParentCommandId
                                  select h).Cast<object>();

                // Horizontal types match on ParentCommandId across all rows, so every horizontal
                // that shares the command's parent id is highlighted.
                associatedElements.AddRange(horizontal);
            }
            else if (AssemblyBase.IsFramingSystemFiller(command.Type))
            {
                // For filler assemblies, find the corresponding MetaVertical
                var doorJamb = FindDoorJamb(command);

                // A filler adds at most one element, and none when no jamb is found.
                if (doorJamb is not null)
                {
                    associatedElements.Add(doorJamb);
                }
            }

            return associatedElements;
        }

        /// <summary>
        /// Finds the entrance whose PanelNumber equals the filler's column number. If that entrance
        /// is a subframe with a jamb on the filler's side, that jamb is used; otherwise the method
        /// looks up a door-jamb vertical on the matching side. It returns null when there is no
        /// metadata or no entrance.
        /// </summary>
        MetaVertical FindDoorJamb(UpdateAssemblyCommand command)
        {
            if (ElevationMetadata is null)
            {
                return null;
            }

            var doorCommand=ElevationMetadata.Entrances.FirstOrDefault(item => item.PanelNumber== command.MetaColumnNumber);

            if (doorCommand is null)
            {
                return null;
            }

            if (command.Type == AssemblyType.DoorJambFillerLeft)
            {
                if (doorCommand.IsSubframe && doorCommand.SubframeJambLeft is not null)
                {
                    return doorCommand.SubframeJambLeft;
                }

                // The left jamb sits just before the door's first panel: with StartPanel 4, the
                // door-jamb vertical numbered 3 is returned.
                return ElevationMetadata.Verticals.FirstOrDefault(vertical => vertical.IsDoorJamb && vertical.VerticalNumber == doorCommand.Command.StartPanel - 1);
            }
            else if (command.Type == AssemblyType.DoorJambFillerRight)
            {
                if (doorCommand.IsSubframe && doorCommand.SubframeJambRight is not null)
                {
                    return doorCommand.SubframeJambRight;
                }

                // The right jamb uses EndPanel directly: with EndPanel 6, the door-jamb vertical
                // numbered 6 is returned.
                return ElevationMetadata.Verticals.FirstOrDefault(vertical => vertical.IsDoorJamb && vertical.VerticalNumber == doorCommand.Command.EndPanel);
            }

            // Any other filler type has no jamb to highlight.
            return null;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an instance of <see cref="AssemblyToolTabViewModel"/>
        /// </summary>
        public AssemblyToolTabViewModel(
                IAppService appService,
                IEventAggregator eventAggregator,
                ApiClient apiClient,
                ILocalUserSettingsService localUserSettingsService,
                IDrawingBehaviorsService drawingBehaviorsService,
                IEditorPermissionContext editorPermissionContext) : base(localUserSettingsService,eventAggregator, appService, editorPermissionContext, null)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            this.apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;
            // Save receives the edited row's wrapper from the grid, and DeleteElement receives a
            // command id.
            SaveCommand = new DelegateCommand<UpdateAssemblyWrapper>(Save);
            DeleteElementCommand = new DelegateCommand<string>(DeleteElement);
         
        }

        #endregion
      
        #region Methods

        /// <summary>
        /// Loads the commands, enables highlighting and subscribes to framing system changes when the tab is activated
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            // The add command is enabled only while elevation metadata exists, so its state is
            // re-checked on every activation.
            ShowAssemblyEditViewCommand.RaiseCanExecuteChanged();
            LoadCommands();

            // Initialize assembly highlighting
            InitializeAssemblyHighlighting();

            // Update help content to the tab of this view
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-alternates.md", "ToolTabChanged"));

            // Paired with the Unsubscribe in Deactivate; the handler runs on the UI thread because
            // it changes the active elevation and raises a content change.
            _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Subscribe(OnFramingSystemUpdated, ThreadOption.UIThread);

        }

        /// <summary>
        /// Removes highlighting and unsubscribes from framing system changes when the tab is deactivated
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            // Cleanup assembly highlighting
            CleanupAssemblyHighlighting();

            // Ends the subscription made in Activate, so framing system changes made while the tab
            // is inactive do not reach this handler.
            _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Unsubscribe(OnFramingSystemUpdated);
        }

        /// <summary>
        /// Disable add controls during async execution
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
            // Blocks adding while a save or delete is still processing.
            IsEnabledAddCommand = false;
        }

        /// <summary>
        /// Enable add controls after async execution
        /// </summary>
        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledAddCommand = true;
        }

        /// <summary>
        /// A failed reprocess or save is shown to the user: ExecuteAsyncAction reports it here
        /// instead of letting it reach the caller's catch.
        /// </summary>
        protected override void OnActionFailed(Exception exception)
        {
            // GetBaseException reaches the innermost exception, so the toast shows the root cause
            // instead of a wrapper's message; nothing is shown when QuickToaster is null.
            QuickToaster?.ShowError(exception.GetBaseException().Message);
        }

        private void OnFramingSystemUpdated(FramingSystem framingSystem)
        {
            // With no active elevation, the new framing system has nowhere to go and the event is
            // ignored.
            if (ActiveElevation is null)
            {
                return;
            }

            ActiveElevation.FramingSystem = framingSystem;
            // Raised after the assignment so that listeners read the new framing system.
            _appService.NotifyActiveElevationContentChanged();
        }



        /// <summary>
        /// Performs initialization when the active elevation changes.
        /// </summary>
        /// <param name="elevationWrapper">Elevation wrapper to use for initialization</param>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);

            // Refresh assembly highlighting for the new elevation
            RefreshAssemblyHighlightingForNewElevation();

            // Metadata may differ for the new elevation, so the add command's enabled state is
            // re-evaluated.
            ShowAssemblyEditViewCommand.RaiseCanExecuteChanged();

            // When no elevation is active, the method stops once highlights are cleared and does
            // not reload the list.
            if (ActiveElevation is null)
            {
                return;
            }

            LoadCommands();
        }

        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);

            // After deactivation the behavior is null, so a metadata change creates and registers
            // a new one instead of only clearing highlights.
            if (_assemblyHighlightBehavior == null)
            {
                InitializeAssemblyHighlighting();
                return;
            }

            RefreshAssemblyHighlightingForNewElevation();
        }

        /// <summary>
        /// Loads the assembly update commands of the active elevation into the elements list
        /// </summary>
        public void LoadCommands()
        {
            // Cleared first, so the list ends up empty when no elevation is active.
            Elements.Clear();

            if (ActiveElevation is null)
            {
                return;
            }

            // Produces one wrapper per UpdateAssemblyCommand, in the order these commands appear
            // in ElevationCommands.
            foreach (UpdateAssemblyCommand alternate in ActiveElevation.ElevationCommands.OfType<UpdateAssemblyCommand>())
            {
                ElevationMetadata elevationMetadata = ElevationMetadata;

                var assemblies = new List<AssemblyBase>();
                // Filler types take their candidates from the framing system; with no framing
                // system the wrapper gets an empty list.
                if (AssemblyBase.IsFramingSystemFiller(alternate.Type))
                {
                    {
                        if (ActiveElevation.FramingSystem is not null)
                        {
                            assemblies.AddRange(ActiveElevation.FramingSystem.Assemblies.Where(assembly => assembly.Type == alternate.Type));
                        }
                    }
                }
                else if (alternate.Type == AssemblyType.DoorFrame
                                || alternate.Type == AssemblyType.CustomDoorCap
                                || alternate.Type == AssemblyType.CustomDoorJambRight
                                || alternate.Type == AssemblyType.CustomDoorJambLeft)
                {
                    // Door frame types take their candidates from the entrance whose command
                    // starts at this column. First throws when no entrance command has StartPanel
                    // equal to MetaColumnNumber, or when no job entrance has that command's
                    // EntranceId.
                    EntranceCommand entranceCommand = ActiveElevation.ElevationCommands.OfType<EntranceCommand>().First(ec => ec.StartPanel == alternate.MetaColumnNumber);
                    Entrance entrance = _appService.Job.Entrances.First(e => e.Id == entranceCommand.EntranceId);
                    if (entrance is not null)
                    {
                        assemblies.AddRange(entrance.DoorFrame.Assemblies.Where(x => x.Type == alternate.Type));
                    }
                }
                else
                {
                    if (ActiveElevation.FramingSystem is not null)
                    {
                        // Every other type is matched by type against the framing system's
                        // assemblies.
                        assemblies.AddRange(ActiveElevation.FramingSystem.Assemblies.Where(x => x.Type == alternate.Type));
                    }
                }

                // Each wrapper gets a new list copy of the elevation commands, plus the current
                // metadata and its candidate assemblies.
                Elements.Add(new UpdateAssemblyWrapper(alternate, ActiveElevation.ElevationCommands.ToList(), elevationMetadata, assemblies));
            }
        }

        #endregion

        #region ShowAssemblyEditViewCommand

        public DelegateCommand ShowAssemblyEditViewCommand
        {
            get
            {
                // Built once on first access. CanExecute is true only while ElevationMetadata is
                // set, and is re-evaluated by the RaiseCanExecuteChanged calls in Activate and
                // OnActiveElevationChanged.
                return _showAssemblyEditViewCommand ?? (_showAssemblyEditViewCommand =
                           new DelegateCommand(ShowAddExcludeView, () => ElevationMetadata is not null));
            }
        }

        void ShowAddExcludeView()
        {
            // Shows the add view in the same region that holds this list.
            RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabAddView");
        }

        #endregion

        #region SaveCommand

        public ICommand SaveCommand { get; set; }

        private async void Save(UpdateAssemblyWrapper wrapper)
        {
            // The command is looked up by the wrapper's id in both the model's command list and
            // the layout's ElevationCommands, because both copies have to carry the new assembly
            // before UpdateModel runs.
            UpdateAssemblyCommand command = (UpdateAssemblyCommand)ActiveElevation.Model.Commands.FirstOrDefault(x => x.Id == wrapper.Id);
            UpdateAssemblyCommand commandFromLayout = (UpdateAssemblyCommand)ActiveElevation.ElevationCommands.FirstOrDefault(x => x.Id == wrapper.Id);

            if (command is not null)
            {
                // A chained assignment writes the chosen AssemblyId to both copies.
                command.AssemblyId = commandFromLayout.AssemblyId = wrapper.AssemblyId;

                ActiveElevation.UpdateModel();

                // Processing, upload and notification run in this order, and a failure in one step
                // skips the steps after it.
                await ExecuteAsyncAction(async () =>
                {
                    await _appService.ProcessElevation(ActiveElevation.Model);
                    await apiClient.JobPatchClient.UpdateJob(_appService.Job);

                    // Update the open CAD drawing
                    _appService.NotifyActiveElevationContentChanged();
                });
            }
        }

        #endregion

        #region DeleteElementCommand

        public ICommand DeleteElementCommand { get; set; }

        /// <summary>
        /// Removes a command by id from both command lists, rebuilds the model, then reprocesses,
        /// uploads and notifies in the same way as Save; a null id does nothing.
        /// </summary>
        private async void DeleteElement(string id)
        {
            try
            {
                if (id is not null)
                {
                    // RemoveAll drops every model command with this id, while the layout list
                    // removes only the first match.
                    ActiveElevation.Model.Commands.RemoveAll(ec => ec.Id == id);
                    var elevationCommandToRemove = ActiveElevation.ElevationCommands.FirstOrDefault(ec => ec.Id == id);
                    ActiveElevation.ElevationCommands.Remove(elevationCommandToRemove);

                    ActiveElevation.UpdateModel();

                    // Process elevation and update UI
                    await ExecuteAsyncAction(async () =>
                    {
                        await _appService.ProcessElevation(ActiveElevation.Model);
                        await apiClient.JobPatchClient.UpdateJob(_appService.Job);

                        // Update the open CAD drawing
                        _appService.NotifyActiveElevationContentChanged();
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from the removal and the model update, which run before
                // ExecuteAsyncAction.
                QuickToaster?.ShowError(ex.GetBaseException().Message);
            }
        }


        #endregion

        #region Assembly Highlighting

        /// <summary>
        /// Initializes the assembly highlighting behavior for the active CAD view.
        /// </summary>
        void InitializeAssemblyHighlighting()
        {
            // Reuses an existing behavior and adds it to the service only when it is not already
            // there, so repeated calls from Activate and metadata changes register it once.
            if (_assemblyHighlightBehavior == null)
            {
                _assemblyHighlightBehavior = new AssemblyHighlightDrawingBehavior();
            }

            if (!_drawingBehaviorsService.Contains(_assemblyHighlightBehavior))
            {
                _drawingBehaviorsService.AddBehavior(_assemblyHighlightBehavior);
            }
        }

        /// <summary>
        /// Only clears highlights: the behavior stays registered and SelectedAssembly keeps its
        /// value.
        /// </summary>
        void RefreshAssemblyHighlightingForNewElevation()
        {
            // Clear existing highlights (view might be different now)
            _assemblyHighlightBehavior?.ClearAssemblyHighlights();
        }

        /// <summary>
        /// Cleanup assembly highlighting when the view is deactivated.
        /// </summary>
        void CleanupAssemblyHighlighting()
        {
            // Removing the behavior from the service and nulling the field means the next Activate
            // builds and registers a fresh behavior.
            if (_assemblyHighlightBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(_assemblyHighlightBehavior);
                _assemblyHighlightBehavior = null;
            }
        }

        #endregion
    }
}
