/*
 * Keeps an editor tool tab's list of exclude commands in step with the active elevation and
 * highlights the selected one in the drawing viewport. Activation and elevation changes rebuild
 * the Excluded collection from the elevation's ExcludeCommand entries. Selection changes go
 * through OnSelectedExcludeChanged to a highlight behavior that is registered with the drawing
 * behaviors service on activation and removed on deactivation. Deleting removes the command from
 * both the model and the wrapped command list, then reprocesses the elevation, saves the job and
 * republishes the active elevation inside the base class's async action. ExcludeWrapper exposes an
 * ExcludeCommand for binding and turns its type into a display label.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Help;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Models.Events;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.BaseLongitudinal;
using FendeVio.Modules.Main.ViewModels.Common;
using FendeVio.Processing.Events;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Exclude
{
    public class ExcludeToolTabViewModel : ActiveToolViewModel, IPaneModel, IRegionManagerAware
    {
        private IAppService _appService;
        private IEventAggregator _eventAggregator;
        private readonly ApiClient apiClient;
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        /// <summary>
        /// Null both before first activation and after cleanup, so a null check here tells whether
        /// highlighting is currently set up.
        /// </summary>
        private ExcludeHighlightDrawingBehavior _excludeHighlightBehavior;
        private ExcludeWrapper _selectedExclude;

        #region View 
        /// <summary>
        /// Initialize Exclude highlighting system
        /// </summary>
        private void InitializeExcludeHighlighting()
        {
            // Reusing an existing instance keeps repeated initialization from creating a second
            // behavior.
            if (_excludeHighlightBehavior == null)
            {
                _excludeHighlightBehavior = new ExcludeHighlightDrawingBehavior();
            }

            // Add to viewport
            if (!_drawingBehaviorsService.Contains(_excludeHighlightBehavior))
            {
                // The Contains check keeps the same behavior from being registered twice when both
                // Activate and a metadata change call this method.
                _drawingBehaviorsService.AddBehavior(_excludeHighlightBehavior);
            }
        }

        /// <summary>
        /// Refresh Exclude highlighting when elevation changes
        /// </summary>
        private void RefreshExcludeHighlightingForNewElevation()
        {
            if (_excludeHighlightBehavior != null)
            {
                _excludeHighlightBehavior.ClearExcludeHighlights();
                // Going through the property setter runs OnSelectedExcludeChanged, so no wrapper
                // from the previous elevation stays highlighted.
                SelectedExclude = null; // Clear selection
            }
        }

        /// <summary>
        /// Cleanup Exclude highlighting resources
        /// </summary>
        private void CleanupExcludeHighlighting()
        {
            if (_excludeHighlightBehavior != null)
            {
                _drawingBehaviorsService.RemoveBehavior(_excludeHighlightBehavior);
                // Nulling the field makes the next Activate build a fresh behavior and makes
                // OnSelectedExcludeChanged return early while the tab is inactive.
                _excludeHighlightBehavior = null;
            }
        }

        #endregion
        #region Properties 
        public string Header { get; set; } = "Exclude";
        private bool _isEnabledAddCommand = true;
        private ObservableCollection<ExcludeWrapper> _excluded = new ObservableCollection<ExcludeWrapper>();
        public ExcludeToolTabViewModel(
            IAppService appService, 
            IEventAggregator eventAggregator,
            ApiClient apiClient,
            ILocalUserSettingsService localUserSettingsService,
            IDrawingBehaviorsService drawingBehaviorsService,
            IEditorPermissionContext editorPermissionContext
            )
           : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            this.apiClient = apiClient;
            _drawingBehaviorsService = drawingBehaviorsService;
            DeleteExcludeCommand = new DelegateCommand<string>(DeleteExclude);
        }

        public IRegionManager RegionManager { get; set; }
        public DockState Position { get; set; }
        public bool IsEnabledAddCommand
        {
            get { return _isEnabledAddCommand; }
            set { this.SetProperty(ref _isEnabledAddCommand, value); }
        }
        public ObservableCollection<ExcludeWrapper> Excluded
        {
            get
            {
                return _excluded;
            }
            set
            {
                this.SetProperty(ref _excluded, value);
            }
        }

        public ExcludeWrapper SelectedExclude
        {
            get => _selectedExclude;
            set
            {
                // SetProperty returns false when the same reference is assigned again, so
                // reselecting the current wrapper does not redo the highlight.
                if (SetProperty(ref _selectedExclude, value))
                {
                    OnSelectedExcludeChanged();
                }
            }
        }
        private void OnSelectedExcludeChanged()
        {
            // Highlighting needs both the behavior and elevation metadata; without either, a
            // selection change only updates the property.
            if (_excludeHighlightBehavior == null || ElevationMetadata == null)
                return;

            // A null selection, or a wrapper whose Model is null, falls through to clearing all
            // highlights.
            if (SelectedExclude?.Model != null)
            {
                _excludeHighlightBehavior.HighlightExclude(SelectedExclude);
            }
            else
            {
                _excludeHighlightBehavior.ClearExcludeHighlights();
            }
        }


        #endregion
        #region Methods
        public override void Activate()
        {
            base.Activate();
            ShowExcludeViewCommand.RaiseCanExecuteChanged();
            InitializeExcludeHighlighting();
            // The same collection instance is cleared and refilled, so bindings keep their
            // reference; the wrappers are new, so an earlier SelectedExclude object is no longer
            // in the list.
            Excluded.Clear();

            // With no active elevation the list stays empty.
            if (ActiveElevation != null)
                foreach (var excludeCommand in ActiveElevation.ElevationCommands.OfType<ExcludeCommand>())
                {
                    Excluded.Add(new ExcludeWrapper(excludeCommand));
                }


            // Points the help system at this tab's page.
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                                       new HelpContextChangedEventArgs(
                                           "/docs/tooltabs-excludes.md",
                                           "ToolTabChanged"));
        }
        public override void DisableControlsOnAsyncActionExecute()
        {
            IsEnabledAddCommand = false;
        }
        public override void EnableControlsAfterAsyncActionExecute()
        {
            IsEnabledAddCommand = true;
        }
        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            // Highlights and selection are cleared before the base handler runs and before the
            // list is rebuilt for the new elevation.
            RefreshExcludeHighlightingForNewElevation();
            base.OnActiveElevationChanged(elevationWrapper);
            ShowExcludeViewCommand.RaiseCanExecuteChanged();
            Excluded.Clear();
            if (ActiveElevation != null)
                foreach (var excludeCommand in ActiveElevation.ElevationCommands.OfType<ExcludeCommand>())
                {
                    Excluded.Add(new ExcludeWrapper(excludeCommand));
                }
        }
        DelegateCommand _showExcludeViewCommand;
        /// <summary>
        /// Created lazily on first access; CanExecute depends on ElevationMetadata, which is why
        /// activation, elevation changes and metadata changes all raise CanExecuteChanged.
        /// </summary>
        public DelegateCommand ShowExcludeViewCommand => _showExcludeViewCommand
                 ?? (_showExcludeViewCommand = new DelegateCommand(ShowAddExcludeView, () =>
                 {
                     return ElevationMetadata != null;
                 }));

        void ShowAddExcludeView()
        {
            // Navigates the tab's own region to the add view, so RegionManager must be set before
            // this command runs.
            RegionManager.RequestNavigate("ExcludeToolTabRegion", "ExcludeToolTabAddView");
        }
        public ICommand DeleteExcludeCommand { get; set; }

        public override void Deactivate()
        {
            base.Deactivate();
            CleanupExcludeHighlighting();
        }

        protected async override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            base.OnActiveElevationMetadataChanged(args);
            ShowExcludeViewCommand.RaiseCanExecuteChanged();

            if (_excludeHighlightBehavior == null)
            {
                InitializeExcludeHighlighting();
            }
            else
            {
                // The refresh sets SelectedExclude to null, so the re-apply step below only finds
                // a selection when the behavior was just initialized.
                RefreshExcludeHighlightingForNewElevation();
            }

            // Re-apply selection if exists
            if (SelectedExclude?.Model != null)
            {
                OnSelectedExcludeChanged();
            }
        }
        /// <summary>
        /// Declared async void, so failures are caught here and shown as an alert rather than
        /// passed to the caller; a null id does nothing.
        /// </summary>
        private async void DeleteExclude(string id)
        {
            try
            {

                if (id != null)
                {

                    // The model loses every command with this id, while the next line removes only
                    // the first matching wrapped command.
                    ActiveElevation.Model.Commands.RemoveAll(ec => ec.Id == id);
                    ActiveElevation.ElevationCommands.Remove(ActiveElevation.ElevationCommands.FirstOrDefault(x => x.Id == id));
                    ActiveElevation.UpdateModel();


                    // Steps run in order: the elevation is reprocessed, the job is sent through
                    // JobPatchClient.UpdateJob, then the active elevation is republished for
                    // subscribers.
                    await base.ExecuteAsyncAction(async () =>
                    {
                        await _appService.ProcessElevation(ActiveElevation.Model);
                        await apiClient.JobPatchClient.UpdateJob(_appService.Job);
                        _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ActiveElevation);
                    });
                }
            }
            catch (Exception ex)
            {
                // GetBaseException shows the innermost exception's message, not that of any
                // wrapping exception.
                RadWindow.Alert(ex.GetBaseException().Message);
            }
        }
        #endregion
    }
    /// <summary>
    /// Bindable view of one ExcludeCommand: reads come straight from the model, and the Type and Id
    /// setters write through to it.
    /// </summary>
    public class ExcludeWrapper : ValidatableBindableBase, IDataErrorInfo
    {
        public ExcludeWrapper(ExcludeCommand excludeCommand)
        {
            Model = excludeCommand;
        }
        public ExcludeCommand Model { get; set; }
        public string Type
        {
            get { return Model.Type; }
            set
            {
                // Writes the model first, then raises change notification and validates the new
                // value.
                Model.Type = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Type), value);
            }
        }

        public string Label
        {
            get
            {
                // Maps the command type to a label, for example MetaHorizontal with Row 0 gives
                // "Sill" and with Row 2 gives "Horizontal", MetaVertical gives "Vertical",
                // ReceptorRun gives "Receptor", and any other type gives an empty string; setting
                // Type raises no notification for Label.
                if (this.Model.Type == "MetaHorizontal")
                {
                    if (Model.Row == 0)
                    {
                        return "Sill";
                    }
                    else
                    {
                        return "Horizontal";
                    }

                }
                else if (this.Model.Type == "MetaVertical")
                {
                    return "Vertical";
                }
                else if (this.Model.Type == "ReceptorRun")
                {
                    return "Receptor";
                }
                return "";
            }
        }
        /// <summary>
        /// The display order is taken from the command's Number.
        /// </summary>
        public int Order => Model.Number;
        public string ParrentCommandId => Model.ParentCommandId;
        public double X => Model.X;
        public double Y => Model.Y;
        public string Id
        {
            get { return Model.Id; }
            set
            {
                Model.Id = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Id), value);
            }
        }
        public string Error { get; set; }
        /// <summary>
        /// Returns null for every column, so IDataErrorInfo reports no per-column errors; Error is
        /// a plain settable property.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return null;
            }
        }
    }
}
