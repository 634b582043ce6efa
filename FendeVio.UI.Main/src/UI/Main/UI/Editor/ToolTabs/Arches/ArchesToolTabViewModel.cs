using System.Collections.ObjectModel;
using System.ComponentModel;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DryIoc;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.Controls.Navigation;
using ToastNotifications.Messages;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
    /// <summary>
    /// View model for the arches tool tab.
    /// </summary>
    /// <seealso cref="ActiveToolViewModel" />
    /// <seealso cref="FendeVio.UI.Common.Prism.IRegionManagerAware" />
    /// <seealso cref="FendeVio.UI.Common.Prism.IWindowManagerAware" />
    public class ArchesToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware, IWindowManagerAware
    {
        #region injections and fields ------------------------------------------

        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArchesToolTabViewModel" /> class.
        /// </summary>
        /// <param name="appService"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="localUserSettingsService"></param>
        public ArchesToolTabViewModel(IAppService appService, IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService, IApiClient apiClient, IErrorLogger errorLogger,
            IDrawingBehaviorsService drawingServiceBehavior, IEditorPermissionContext editorPermissionContext) :
            base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _drawingBehaviorsService = drawingServiceBehavior;

            // IManagerAware implementations
            Position = DockState.DockedBottom;
        
            // Starts with an empty collection so LoadArches can call Clear before any arch is
            // loaded.
            Arches = new ObservableCollection<ArchCommand>();
          
        }
        
        #endregion ----------

        #region Properties -----------------------------------------------------

        #region IManagerAware implementations

        /// <summary>
        /// Gets or sets the position in the view when it first appears.
        /// </summary>
        public DockState Position { get; set; }

        #endregion ----------
        #region IRegionManagerAware Implementation

        /// <summary>
        /// Gets or sets the region manager.
        /// </summary>
        public IRegionManager RegionManager { get; set; }

        #endregion ----------
        #region IWindowManagerAware Implementation

        /// <summary>
        /// Gets or sets the window manager.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        #endregion ----------
        #region Region specific

        private ObservableCollection<ArchCommand> _arches;
        public ObservableCollection<ArchCommand> Arches
        {
            get => _arches; set => SetProperty(ref _arches, value);
        }
        
        private ArchCommand _selectedArch;
        public ArchCommand SelectedArch { get => _selectedArch; set
            {
                SetProperty(ref _selectedArch, value); 
            } }

        #endregion ----------
        #region ToolTab specific

        public override void Activate()
        {
            base.Activate();
            // Refreshes the Add button state before LoadArches changes SelectedArch. The
            // ObservesProperty hook on SelectedArch refreshes it again once the selection is set.
            AddCommand.RaiseCanExecuteChanged();
            LoadArches();
        }

        public void LoadArches()
        {
            var activeElevation = ActiveElevation;
            // Only the first ArchCommand on the elevation is shown, so the list never holds more
            // than one arch. A missing elevation gives null here and goes to the empty branch.
            var model = activeElevation?.ElevationCommands.OfType<ArchCommand>().FirstOrDefault();
            if (model is not null)
            {
                // Creates a new collection, not an in-place update. Any view bound to the old
                // instance is notified through SetProperty on Arches.
                Arches = new()
                {
                    model
                };

                SelectedArch = model;
            }
            else
            {
                // Clears in place so the bound list empties without replacing the collection.
                Arches.Clear();
                SelectedArch = null;
            }
        
        }
        
        #endregion ----------
        #region Add Arch

        private DelegateCommand _addCommand;
        
        /// <summary>
        /// Gets the add command.
        /// </summary>
        /// <value>
        /// The add command.
        /// </value>
        public DelegateCommand AddCommand => _addCommand ?? (_addCommand = new DelegateCommand(
                AddNewArch,
                CanAddArch)
            .ObservesProperty(() => SelectedArch!)
            .ObservesProperty(() => ElevationMetadata!))
            ;
        
        
        /// <summary>
        /// Adds a new model.
        /// </summary>
        private void AddNewArch() 
        {
            // With no navigation parameters the add view opens in add mode. EditArch opens the
            // same view with an edit request.
            RegionManager.RequestNavigate("ArchesToolTabRegion",
                nameof(ArchesToolTabAddView));
         
        }

        /// <summary>
        /// Determines whether a new arch can be added.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if a new arch can be added; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddArch()
        {
            // Only one arch per elevation is supported by this panel. Add is offered only when
            // none is selected, an elevation is active and metadata is loaded.
            if (SelectedArch != null)
            {
                return false;
            }
            if (ActiveElevation == null)
            {
                return false;
            }
            if (ElevationMetadata == null)
            {
                return false;
            }
            
            return true;
        }
        
        #endregion ----------
        #region Edit Arch

        private DelegateCommand<string> _editArchCommand;
        
       
        /// <summary>
        /// Gets the edit arch command.
        /// </summary>
        /// <value>
        /// The edit arch command.
        /// </value>
        public DelegateCommand<string> EditArchCommand => _editArchCommand ??= new DelegateCommand<string>(EditArch);
        
        public void EditArch(string id)
        {
            // Looks the arch up by id in the loaded list. When the list is out of date with the
            // elevation, the user is told to reopen the tab.
            var arch = Arches.FirstOrDefault(a => a.Id == id);

            if (arch is not null)
            {
                // The request is passed under the "request" key, and the target view reads it from
                // there. The true flag passed alongside the arch marks this as an edit.
                var parameters = new NavigationParameters()
                {
                    {"request",new EditArchCommandRequest(true,arch) }
                }; 
                
                RegionManager.RequestNavigate("ArchesToolTabRegion",
                    nameof(ArchesToolTabAddView),parameters);
                
            }
            else
            {
                QuickToaster? .ShowError("Unable to edit arch command. Try clicking off and back onto the arch tab to refresh and try again.");
            }
        }
        #endregion ----------

        #region Delete Arch

        private DelegateCommand<string> _deleteArchCommand;

        
        
        /// <summary>
        /// Gets the delete arch command.
        /// </summary>
        /// <value>
        /// The delete arch command.
        /// </value>
        public DelegateCommand<string> DeleteArchCommand => _deleteArchCommand ??= new DelegateCommand<string>(DeleteArch);


        /// <summary>
        /// Runs as async void because it is bound to a command, so an exception thrown by either
        /// await is not returned to a caller; it is shown and logged here. The steps run in a fixed
        /// order: remove from the panel, remove from the elevation, rebuild the model, mark it dirty,
        /// save locally, then send the job.
        /// </summary>
        public async void DeleteArch(string id)
        {
            if (ActiveElevation is null)
            {
                QuickToaster?.ShowError($"{nameof(ActiveElevation)} was unexpectedly null while trying to delete an arch command.");
                // Logs the same message that was shown to the user. With no elevation the method
                // returns before anything is changed.
                _errorLogger.Catch2(new Exception($"{nameof(ActiveElevation)} was unexpectedly null while trying to delete an arch command."), false, null);
                return;
            }
            
            // The lookup searches the panel's list, not the elevation, so an id that LoadArches
            // has not picked up is reported as missing.
            var model = Arches.FirstOrDefault(a => a.Id == id);
            
            if(model is not null)
            {
                Arches.Remove(model);
                // After removal this is null when the list held the single arch, which lets
                // CanAddArch return true again. AddCommand observes SelectedArch, so the Add
                // button re-enables.
                SelectedArch = Arches.FirstOrDefault();
                
                // update the project
                ActiveElevation.ElevationCommands.Remove(model);
                ActiveElevation.UpdateModel();
                // Setting IsDirty after UpdateModel keeps the changed state for the local save
                // that follows.
                ActiveElevation.Model.IsDirty = true;
                
                try
                {
                    // save the model to the local db to have local in memory cache of drawing with updated model
                    await _appService.ProcessActiveElevation();
                    
                    //save the job to the cloud to persist
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                }
                catch (Exception ex)
                {
                    QuickToaster?.ShowError("Unable to save the job after deleting the arch command.");
                    _errorLogger.Catch2(ex, false, null);
                }

            }
            else
            {
                QuickToaster?.ShowError("Unable to delete arch command. Try clicking off and back onto the arch tab  to refresh and try again.");
            }
        }
        #endregion ----------
        #region Activation
       
        
        /// <summary>
        /// An elevation switch repeats the work of Activate, so the list and the Add state follow
        /// the newly shown wall.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);
            AddCommand.RaiseCanExecuteChanged();
            LoadArches();
        }
        
        #endregion ----------

        #endregion ----------

        #region Methods --------------------------------------------------------

        public override void DisableControlsOnAsyncActionExecute()
        {
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
        }
        
        #endregion ----------

        #region Header ---------------------------------------------------------
        
        public string Header { get; set; } = FendeVioConstants.TOOLTAB_ARCHES;
        
        #endregion ----------
    }

    /// <summary>
    /// Holds the three points of an arc together with its radius. All members can be set after
    /// construction.
    /// </summary>
    public class ArcSetEventArgs
    {
        public ArcSetEventArgs(devDept.Geometry.Point3D startPoint, devDept.Geometry.Point3D midPoint,
            devDept.Geometry.Point3D endPoint, double radius)
        {
            StartPoint = startPoint;
            MidPoint = midPoint;
            EndPoint = endPoint;
            Radius = radius;
        }

        public Point3D MidPoint { get; set; }
        
        public Point3D StartPoint { get; set; }
        
        public Point3D EndPoint { get; set; }
        
        public double Radius { get; set; }
    }
}
