/*
 * Drives the rakes tool tab. It lists the active elevation's rake commands, highlights the
 * selected one in the drawing, deletes rakes, and navigates a region to the add/edit view.
 * Activate rebuilds the list and registers a RakeHighlightDrawingBehavior with the drawing
 * behaviors service, and Deactivate removes it and drops the reference, so highlighting works only
 * between those two calls. When the active elevation or its metadata changes, the tab clears
 * highlights, re-evaluates the add command and rebuilds the list. Deleting edits the elevation's
 * commands, reprocesses the elevation and sends the job through the API client.
 */
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;
using FendeVio.Data.Services;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Rake;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Help;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Rake
{
    public class RakeToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware
    {
        private readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IApiClient _apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Created on activation and set back to null on cleanup; the highlight methods do nothing
        /// while it is null.
        /// </summary>
        private RakeHighlightDrawingBehavior _rakeHighlightBehavior;
        private Visibility editVisibility;
        private Visibility emptyListVisibility;

        public string Header { get; set; } = "Rakes";

        public RakeToolTabViewModel(
            IAppService appService,
            IErrorLogger errorLogger,
            IEventAggregator eventAggregator,
            IMessageDialog messageDialog,
            IApiClient apiClient,
            ILocalUserSettingsService localUserSettingsService,
            IUserSettingsService userSettingsService,
            IDrawingBehaviorsService drawingBehaviorsService,
            IEditorPermissionContext editorPermissionContext) 
            : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, null)
        {
            _appService = appService;
            _errorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;
            _userSettingsService = userSettingsService;

            Position = DockState.DockedBottom;
            // Starts empty so the list binding has a value before the first activation.
            Rakes = new List<NewRakeCommand>();
        }

        public IRegionManager RegionManager { get; set; }

        public DockState Position { get; set; }

        /// <summary>
        /// Initializes rake highlighting for 2D elevation drawings
        /// </summary>
        private void InitializeRakeHighlighting()
        {
            try
            {
                // Create the drawing behavior if it doesn't exist
                if (_rakeHighlightBehavior == null)
                {
                    // Reused across activations while it exists, so repeated calls do not create a
                    // second instance.
                    _rakeHighlightBehavior = new RakeHighlightDrawingBehavior();
                }

                // Add the behavior to the drawing behaviors service
                if (!_drawingBehaviorsService.Contains(_rakeHighlightBehavior))
                {
                    _drawingBehaviorsService.AddBehavior(_rakeHighlightBehavior);
                }

                // Clear any existing highlights and refresh for current elevation
                RefreshRakeHighlightingForNewElevation();
            }
            catch (Exception ex)
            {
                // Failures are shown as a toast when a toaster exists and are logged, not passed
                // to the caller.
                QuickToaster?.ShowError($"Error initializing rake highlighting: {ex.Message}");
                _errorLogger.Catch(ex, false);
            }
        }

        /// <summary>
        /// Refreshes rake highlighting when switching to a new elevation
        /// </summary>
        private void RefreshRakeHighlightingForNewElevation()
        {
            try
            {
                // Clear any existing highlights (the behavior will recreate them as needed)
                if (_rakeHighlightBehavior != null)
                {
                    _rakeHighlightBehavior.ClearRakeHighlights();
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error refreshing rake highlighting: {ex.Message}");
                _errorLogger.Catch(ex, false);
            }
        }

        /// <summary>
        /// Cleans up rake highlighting when the tool tab is deactivated
        /// </summary>
        private void CleanupRakeHighlighting()
        {
            try
            {
                if (_rakeHighlightBehavior != null)
                {
                    // Removing the behavior and then nulling the field makes the next activation
                    // build and register a fresh one.
                    _drawingBehaviorsService.RemoveBehavior(_rakeHighlightBehavior);
                    _rakeHighlightBehavior = null;
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error cleaning up rake highlighting: {ex.Message}");
                _errorLogger.Catch(ex, false);
            }
        }

        public Visibility EditVisibility
        {
            get => editVisibility;
            set { SetProperty(ref editVisibility, value); }
        }

        public Visibility EmptyListVisibility
        {
            get => emptyListVisibility;
            set { SetProperty(ref emptyListVisibility, value); }
        }

        public bool IsSaving { get; set; }

        private List<NewRakeCommand> _rakes;
        public List<NewRakeCommand> Rakes
        {
            get => _rakes;
            set => SetProperty(ref _rakes, value);
        }

        private NewRakeCommand _selectedRake;
        public NewRakeCommand SelectedRake
        {
            get => _selectedRake;
            set
            {
                // SetProperty returns true only when the value changes, so picking the same rake
                // again does not highlight it again.
                if (SetProperty(ref _selectedRake, value))
                {
                    OnSelectedRakeChanged();
                }
            }
        }

        /// <summary>
        /// Handles selected rake change to highlight in drawing
        /// </summary>
        private void OnSelectedRakeChanged()
        {
            try
            {
                // Nothing is highlighted before activation or while the elevation has no metadata.
                if (_rakeHighlightBehavior == null || ElevationMetadata == null) return;

                if (SelectedRake != null)
                {
                    // Highlight the selected rake
                    _rakeHighlightBehavior.HighlightRake(SelectedRake);
                }
                else
                {
                    // Clear highlighting when no rake is selected
                    _rakeHighlightBehavior.ClearRakeHighlights();
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"Error highlighting rake: {ex.Message}");
                _errorLogger.Catch(ex, true);
            }
        }

        public override void Activate()
        {
            base.Activate();
            // The list is rebuilt before highlighting is set up. AddRakeCommand is then
            // re-evaluated because its CanExecute reads ElevationMetadata.
            RefreshCommands();
            
            // Initialize rake highlighting for 2D elevation drawings
            InitializeRakeHighlighting();
            HideHint();
            AddRakeCommand.RaiseCanExecuteChanged();
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                new HelpContextChangedEventArgs("/docs/tooltabs-rakes.md", "ToolTabChanged"));
        }

        /// <summary>
        /// Callers cannot await or catch from an async void, so any exception is wrapped and logged
        /// here.
        /// </summary>
        public override async void Deactivate()
        {
            try
            {
                base.Deactivate();

                // Clean up rake highlighting
                CleanupRakeHighlighting();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error while deactivating Rake Tool Tab", ex), true);
            }
        }

        private DelegateCommand<string> _deleteRakeCommand;
        public DelegateCommand<string> DeleteRakeCommand => _deleteRakeCommand ?? (_deleteRakeCommand = new DelegateCommand<string>(DeleteRake));

        private async void DeleteRake(string id)
        {
            try
            {
                if (ActiveElevation == null) return;

                HideHint();

                // After a successful delete, RefreshCommands at the end rebuilds the list from the
                // elevation's commands, whether or not this removal found a match.
                Rakes.RemoveAll(sc => sc.Id == id);

                var rakeToDelete = ActiveElevation.ElevationCommands.FirstOrDefault(sc => sc.Id == id);
                if (rakeToDelete != null)
                {
                    ActiveElevation.ElevationCommands.Remove(rakeToDelete);
                    // The model is updated and marked dirty before the elevation is reprocessed,
                    // and the job is patched only after processing completes. If no elevation
                    // command has the id, nothing is reprocessed or sent.
                    ActiveElevation.UpdateModel();
                    ActiveElevation.Model.IsDirty = true;
                    await _appService.ProcessActiveElevation();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                }

                RefreshCommands();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error while deleting rake command", ex), true);
            }
        }

        // Commands
        private DelegateCommand<string> _modifyRakeCommand;

        public DelegateCommand<string> ModifyRakeCommand => _modifyRakeCommand ?? (_modifyRakeCommand = new DelegateCommand<string>(ModifyRake));

        private void ModifyRake(string id)
        {
            try
            {
                // Looks the rake up in the displayed list, so an id missing from that list is
                // ignored.
                var rakeToModify = Rakes.FirstOrDefault(r => r.Id == id);

                if (rakeToModify == null) return;

                var parameters = new NavigationParameters();
                // The rake travels under the "request" key; AddNewRake navigates to the same view
                // with no parameters.
                parameters.Add("request", new EditRakeCommandRequest(rakeToModify));

                RegionManager.RequestNavigate("RakeToolTabRegion", "RakeToolTabAddView", parameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(new Exception("Error while modifying command", ex), true);
            }
        }

        private DelegateCommand _addRakeCommand;
        /// <summary>
        /// A rake can be added only while the active elevation has metadata, so callers raise
        /// CanExecuteChanged whenever that may have changed.
        /// </summary>
        public DelegateCommand AddRakeCommand => _addRakeCommand ?? (_addRakeCommand = new DelegateCommand(AddNewRake, () => ElevationMetadata != null));

        public void AddNewRake()
        {
            RegionManager.RequestNavigate("RakeToolTabRegion", "RakeToolTabAddView");
        }

        private void RefreshCommands()
        {
            if (ActiveElevation == null)
                Rakes = new List<NewRakeCommand>();
            else
            {
                // Builds a new list on each call, so SetProperty sees a different instance and
                // notifies. Rakes with a null or empty point coordinate string get one generated.
                Rakes = ActiveElevation.ElevationCommands.OfType<NewRakeCommand>().ToList();

                if (Rakes.Any(r => r.PointCoordString == string.Empty || r.PointCoordString == null))
                {
                    foreach (var rakeCommand in Rakes.Where(r => r.PointCoordString == string.Empty || r.PointCoordString == null))
                    {
                        rakeCommand.GeneratePointCoordString();
                    }
                }
            }

            // Rakes is never null after the branches above, so the placeholder shows only when the
            // list is empty.
            if (Rakes == null || Rakes.Count == 0)
            {
                EmptyListVisibility = Visibility.Visible;
            }
            else
            {
                EmptyListVisibility = Visibility.Hidden;
            }
        }
        public override void DisableControlsOnAsyncActionExecute()
        {
            //Empty. Nothing to disable here
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
            //Empty. Nothing to enable here
        }

        /// <summary>
        /// Clears the old elevation's highlights, then re-evaluates the add command and rebuilds
        /// the list for the new elevation.
        /// </summary>
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            base.OnActiveElevationChanged(elevationWrapper);
            
            // Update rake highlighting for new elevation
            RefreshRakeHighlightingForNewElevation();
            
            AddRakeCommand.RaiseCanExecuteChanged();
            RefreshCommands();
        }

        /// <summary>
        /// Repeats the elevation-change refresh, since AddRakeCommand's CanExecute reads
        /// ElevationMetadata.
        /// </summary>
        protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            
            // Update rake highlighting when elevation metadata changes
            RefreshRakeHighlightingForNewElevation();
            
            AddRakeCommand.RaiseCanExecuteChanged();
            RefreshCommands();
        }
    }

    /// <summary>
    /// Wraps the rake to edit so it can be passed to the add/edit view as a navigation parameter.
    /// </summary>
    public class EditRakeCommandRequest
    {
        public EditRakeCommandRequest(NewRakeCommand rakeCommand)
        {
            RakeCommand = rakeCommand;
        }

        public NewRakeCommand RakeCommand { get; set; }
    }
}
