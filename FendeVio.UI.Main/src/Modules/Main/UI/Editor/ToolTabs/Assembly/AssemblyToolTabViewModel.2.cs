/*
 * Lists each UpdateAssemblyCommand of the active elevation as an UpdateAssemblyWrapper row, with
 * choices taken from the matching entrance door frame or the elevation's framing system. Saving or
 * deleting a row changes both the elevation model's command list and the elevation's
 * ElevationCommands, then reprocesses the elevation, patches the job and republishes
 * ActiveElevationChangedEvent. The selected row drives a highlight drawing behavior, which is
 * registered with the drawing behaviors service while the tab is active. Activate and Deactivate
 * pair up the framing system subscription and the behavior's add and remove, so each Activate
 * should be matched by a Deactivate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls.Docking;

using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;

using FendeVio.Data.Services;
using FendeVio.Help;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.UI.Common.Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToastNotifications.Messages;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly
{
    public class AssemblyToolTabViewModel : ActiveToolViewModel, IPaneModel, INavigationAware, IRegionManagerAware
    {
        private IAppService _appService;
        private IEventAggregator _eventAggregator;
        private readonly ApiClient apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
 
        public string Header { get; set; } = "Assembly";
        private bool _isEnabledAddCommand = true;
        private ObservableCollection<UpdateAssemblyWrapper> _elements = new ObservableCollection<UpdateAssemblyWrapper>();
        private UpdateAssemblyWrapper _selectedAssembly;
        private DelegateCommand _showAssemblyEditViewCommand;
        /// <summary>
        /// Null while the tab is inactive; selection changes then draw nothing.
        /// </summary>
        private AssemblyHighlightDrawingBehavior _assemblyHighlightBehavior;

        public AssemblyToolTabViewModel(IAppService appService, IEventAggregator eventAggregator,
             ApiClient apiClient, ILocalUserSettingsService localUserSettingsService, IDrawingBehaviorsService drawingBehaviorsService, IEditorPermissionContext editorPermissionContext) 
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            this.apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;

            SaveCommand = new DelegateCommand<UpdateAssemblyWrapper>(Save);
            DeleteElementCommand = new DelegateCommand<string>(DeleteElement);
        }

        public IRegionManager RegionManager { get; set; }

        public DockState Position { get; set; }

        public bool IsEnabledAddCommand
        {
            get => _isEnabledAddCommand;
            set => SetProperty(ref _isEnabledAddCommand, value);
        }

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
                if (SetProperty(ref _selectedAssembly, value))
                {
                    OnSelectedAssemblyChanged();
                }
            }
        }

        private void OnSelectedAssemblyChanged()
        {
            // A selection highlights its matching drawing elements, and a null selection clears
            // all highlights.
            if (_assemblyHighlightBehavior != null && SelectedAssembly != null)
            {
                // Find the corresponding elements for the selected assembly
                var assemblyElements = FindAssemblyElements(SelectedAssembly);
                _assemblyHighlightBehavior.HighlightAssemblyElements(assemblyElements);
            }
            else if (_assemblyHighlightBehavior != null)
            {
                // No selection, clear highlights
                _assemblyHighlightBehavior.ClearAssemblyHighlights();
            }
        }

        /// <summary>
        /// Returns the metadata objects drawn for an assembly row, or an empty list when there is
        /// no metadata or the type has no rule here. For example, a LeftJamb with MetaColumnNumber
        /// 3 yields every vertical whose VerticalNumber is 3. Head, Horizontal and Sill rows match
        /// horizontals across all rows by ParentCommandId. Door types fall through to the empty
        /// list.
        /// </summary>
        private List<object> FindAssemblyElements(UpdateAssemblyWrapper assemblyWrapper)
        {
            var result = new List<object>();
            
            if (ElevationMetadata == null)
                return result;

            var command = assemblyWrapper.Model;
            
            // Find elements based on assembly type
            if (command.Type == AssemblyType.LeftJamb || command.Type == AssemblyType.RightJamb || command.Type == AssemblyType.Vertical)
            {
                // Find corresponding verticals
                var verticals = ElevationMetadata.Verticals
                    .Where(v => v.VerticalNumber == command.MetaColumnNumber)
                    .Cast<object>();
                result.AddRange(verticals);
            }
            else if (command.Type == AssemblyType.Head || command.Type == AssemblyType.Horizontal || command.Type == AssemblyType.Sill)
            {
                // Find corresponding horizontals
                var horizontals = ElevationMetadata.HorizontalRows
                    .SelectMany(row => row.Horizontals)
                    .Where(h => h.ParentCommandId == command.ParentCommandId)
                    .Cast<object>();
                result.AddRange(horizontals);
            }
            
            return result;
        }

        public override void Activate()
        {
            base.Activate();

            // The edit view command can only run once metadata exists, so its state is
            // re-evaluated on each activation.
            ShowAssemblyEditViewCommand.RaiseCanExecuteChanged();
            LoadCommands();
            
            // Initialize assembly highlighting behavior
            InitializeAssemblyHighlighting();

             // Push help context for this tab
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-alternates.md", "ToolTabChanged"));
            // Unsubscribed in Deactivate, so framing system changes are only applied while this
            // tab is active.
            _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Subscribe(OnFramingSystemUpdated);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            
            // Clean up assembly highlighting
            CleanupAssemblyHighlighting();
            
            _eventAggregator.GetEvent<JobFramingSystemChangedEvent>().Unsubscribe(OnFramingSystemUpdated);
        }

        public override void DisableControlsOnAsyncActionExecute()
        {
            // Turned back on by EnableControlsAfterAsyncActionExecute.
            IsEnabledAddCommand = false;
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledAddCommand = true;
        }

        protected override void OnActionFailed(Exception exception)
        {
            // Shows the innermost exception's message, not the wrapper's.
            QuickToaster?.ShowError(exception.GetBaseException().Message);
        }

        private void OnFramingSystemUpdated(FramingSystem framingSystem)
        {
            // update active elevation
            if (ActiveElevation == null) return;
            // The new framing system is written onto the active elevation and republished so
            // subscribers see the elevation with its new system.
            ActiveElevation.FramingSystem = framingSystem;
            _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
        }

        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);
            // Refresh assembly highlighting for new elevation
            RefreshAssemblyHighlightingForNewElevation();

            ShowAssemblyEditViewCommand.RaiseCanExecuteChanged();
            // LoadCommands runs only when an elevation is active.
            if (ActiveElevation == null) return;
            LoadCommands();
        }

        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            
            // Ensure assembly highlighting is initialized when metadata is ready
            if (_assemblyHighlightBehavior == null)
            {
                InitializeAssemblyHighlighting();
            }
            else
            {
                // Refresh highlighting with new metadata
                RefreshAssemblyHighlightingForNewElevation();
            }
        }

        public void LoadCommands()
        {
            // Clearing first keeps repeated loads from duplicating rows; with no active elevation
            // the list stays empty.
            Elements.Clear();

            if(ActiveElevation == null)
            {
                return;
            }

            var assemblyCommands = ActiveElevation.ElevationCommands.OfType<UpdateAssemblyCommand>();
            foreach (var alternate in assemblyCommands)
            {
                var eleMetadata = this.ElevationMetadata;

                var selectableAssemblies = new List<AssemblyBase>();

                // Check Entrance Type Commands;
                if (alternate.Type == AssemblyType.LeftDoorJamb || alternate.Type == AssemblyType.RightDoorJamb ||
                   alternate.Type == AssemblyType.DoorHeader || alternate.Type == AssemblyType.TransomHeader)
                {
                    // Door alternates take their choices from the entrance door frame. If no
                    // entrance command starts at this column or the entrance id is not in the job,
                    // the alternate gets no choices.
                    var pilasterCommand = ActiveElevation.ElevationCommands.OfType<EntranceCommand>().
                        FirstOrDefault(ec => ec.StartPanel == alternate.MetaColumnNumber);
                    var entrance = pilasterCommand == null ? null : _appService.Job.Entrances.FirstOrDefault(e => e.Id == pilasterCommand.EntranceId);
                    if (entrance != null)
                    {
                        selectableAssemblies.AddRange(entrance.DoorFrame.Assemblies.Where(x => x.Type == alternate.Type));
                    }
                }
                else if (ActiveElevation.FramingSystem != null)
                {
                    selectableAssemblies.AddRange(ActiveElevation.FramingSystem.Assemblies.Where(x => x.Type == alternate.Type));
                }
                // Each wrapper receives its own list copy of the elevation's commands, taken when
                // the rows are loaded.
                Elements.Add(new UpdateAssemblyWrapper(alternate, ActiveElevation.ElevationCommands.ToList(), eleMetadata, selectableAssemblies));
            }
        }

        /// <summary>
        /// Created once on first access; it can execute only while ElevationMetadata is set.
        /// </summary>
        public DelegateCommand ShowAssemblyEditViewCommand =>
            _showAssemblyEditViewCommand ?? (_showAssemblyEditViewCommand = new DelegateCommand(ShowAddExcludeView,
                () => ElevationMetadata != null));

        private void ShowAddExcludeView()
        {
            RegionManager.RequestNavigate("AssemblyToolTabRegion", "AssemblyToolTabAddView");
        }

        // save
        public ICommand SaveCommand { get; set; }

        private async void Save(UpdateAssemblyWrapper wrapper)
        {
            // The command is looked up by id in both the model's list and the elevation's
            // ElevationCommands, so both carry the chosen AssemblyId. UpdateModel runs before the
            // elevation is processed and the job is patched.
            var selectedCommand = (UpdateAssemblyCommand)ActiveElevation.Model.Commands.FirstOrDefault(x => x.Id == wrapper.Id);
            var viewModelCommand = (UpdateAssemblyCommand)ActiveElevation.ElevationCommands.FirstOrDefault(x => x.Id == wrapper.Id);
            if (selectedCommand != null)
            {
                selectedCommand.AssemblyId = viewModelCommand.AssemblyId = wrapper.AssemblyId;
                ActiveElevation.UpdateModel();
                await this.ExecuteAsyncAction(async () =>
                {
                    await _appService.ProcessElevation(ActiveElevation.Model);
                    await apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
                });
            }
        }

        // delete element
        public ICommand DeleteElementCommand { get; set; }

        /// <summary>
        /// A null id does nothing. RemoveAll drops every model command with the id, while
        /// ElevationCommands loses only its first match. Errors thrown here or while awaiting the
        /// action are shown as a toast.
        /// </summary>
        private async void DeleteElement(string id)
        {
            try
            {
                if (id != null)
                {
                    ActiveElevation.Model.Commands.RemoveAll(ec => ec.Id == id);
                    ActiveElevation.ElevationCommands.Remove(ActiveElevation.ElevationCommands.FirstOrDefault(ec => ec.Id == id));
                    ActiveElevation.UpdateModel();
                    
                    await this.ExecuteAsyncAction(async () =>
                    {
                        await _appService.ProcessElevation(ActiveElevation.Model);
                        await apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
                    });
                }
            }
            catch (Exception e)
            {
                QuickToaster?.ShowError(e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Safe to call repeatedly: an existing behavior is reused and is registered only when the
        /// service does not already contain it.
        /// </summary>
        private void InitializeAssemblyHighlighting()
        {
            if (_assemblyHighlightBehavior == null)
            {
                _assemblyHighlightBehavior = new AssemblyHighlightDrawingBehavior();
            }
            
            // Add behavior if not already added
            if (!_drawingBehaviorsService.Contains(_assemblyHighlightBehavior))
            {
                _drawingBehaviorsService.AddBehavior(_assemblyHighlightBehavior);
            }
        }
        
        /// <summary>
        /// Keeps the behavior registered and only clears what it currently highlights.
        /// </summary>
        private void RefreshAssemblyHighlightingForNewElevation()
        {
            // Clear any existing highlighting
            if (_assemblyHighlightBehavior != null)
            {
                _assemblyHighlightBehavior.ClearAssemblyHighlights();
            }
        }
        
        /// <summary>
        /// Nulling the field makes the next InitializeAssemblyHighlighting create a fresh behavior.
        /// </summary>
        private void CleanupAssemblyHighlighting()
        {
            if (_assemblyHighlightBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(_assemblyHighlightBehavior);
                _assemblyHighlightBehavior = null;
            }
        }
    }
}
