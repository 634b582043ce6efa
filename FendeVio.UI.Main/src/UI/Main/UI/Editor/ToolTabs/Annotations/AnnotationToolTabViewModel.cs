using Microsoft.AspNetCore.SignalR.Client;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Entrances;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations;

/// <summary>
/// This is the VM for the Annotation tool/tab on the left of the elevation editor.
/// </summary>
public class AnnotationToolTabViewModel : ActiveToolViewModel, INavigationAware, IPaneModel, IWindowManagerAware, IToasterAware, IRegionManagerAware, IToolTabHost
{
    /// <summary>
    /// The base receives null for its last argument; this tab passes nothing there.
    /// </summary>
    public AnnotationToolTabViewModel(ILocalUserSettingsService localUserSettingsService,
                                       IEventAggregator eventAggregator,
                                       IErrorLogger errorLogger,
                                       IAppService appService,
                                       IApiClient apiClient,
                                       IEditorPermissionContext editorPermissionContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, null)
    {
        // Tells the docking host to place this pane at the bottom when it is first docked.
        Position = DockState.DockedBottom;

        _errorLogger = errorLogger;
        _appService = appService;
        _apiClient = apiClient;
        // Starts empty so bindings never see null before an elevation is active.
        ElevationAnnotations = new ObservableCollection<AnnotationViewModel>();

    }

    #region Private Properties

    /// <summary>
    ///     The <see cref="IAppService" /> instance
    /// </summary>
    private readonly IAppService _appService;

    /// <summary>
    ///     The <see cref="IErrorLogger" /> instance
    /// </summary>
    private readonly IErrorLogger _errorLogger;

    private readonly IApiClient _apiClient;

    #endregion Private Properties

    #region IPaneModel Implementation 

    /// <summary>
    /// IPaneModel Implementation 
    /// </summary>
    public string Header { get; set; } = "Annotations";

    /// <summary>
    ///     Property - The <see cref="IWindowManager" /> instance
    /// </summary>
    public IWindowManager WindowManager { get; set; }

    /// <summary>
    ///     The RegionManager property
    /// </summary>
    public IRegionManager RegionManager { get; set; }

    /// <summary>
    /// IPaneModel implementation
    /// </summary>
    public DockState Position { get; set; }

    #endregion IPaneModel Implementation

    #region Notes Logic
    private ObservableCollection<AnnotationViewModel> _elevationAnnotations;
    /// <summary>
    /// The elevation notes/annotations
    /// </summary>
    public ObservableCollection<AnnotationViewModel> ElevationAnnotations
    {
        get { return _elevationAnnotations; }
        set { SetProperty(ref _elevationAnnotations, value); }
    }

    /// <summary>
    /// Starts true so the add buttons work before any async action has run.
    /// </summary>
    private bool _isEnabledAddCommand = true;
    public bool IsEnabledAddCommand
    {
        get { return _isEnabledAddCommand; }
        set { SetProperty(ref _isEnabledAddCommand, value); }
    }

    /// <summary>
    /// Launches view to add a text annotation
    /// </summary>
    private DelegateCommand _addTextAnnotationCommand;
    /// <summary>
    /// Launches view to add a text annotation
    /// </summary>
    public DelegateCommand AddTextAnnotationCommand =>
        _addTextAnnotationCommand ?? (_addTextAnnotationCommand = new DelegateCommand(AddTextAnnotation));

    /// <summary>
    /// Launches view to add a text annotation
    /// </summary>
    public void AddTextAnnotation()
    {
        // Pass parameters to the target VM
        var p = new NavigationParameters
        {
            { "request", new AddEditAnnotationNavigationParameters(null, AnnotationType.TextAnnotation) }
        };

        // Navigate to our destination and pass it the parameters.
        RegionManager.RequestNavigate("AnnotationToolTabRegion", "AnnotationToolTabAddView", p);
    }

    /// <summary>
    /// Launches view to add a leader annotation
    /// </summary>
    private DelegateCommand _addLeaderAnnotationCommand;
    /// <summary>
    /// Launches view to add a leader annotation
    /// </summary>
    public DelegateCommand AddLeaderAnnotationCommand =>
        _addLeaderAnnotationCommand ?? (_addLeaderAnnotationCommand = new DelegateCommand(AddLeaderAnnotation));

    /// <summary>
    /// Launches view to add a leader annotation
    /// </summary>
    public void AddLeaderAnnotation()
    {
        // Pass parameters to the target VM
        var p = new NavigationParameters
        {
            { "request", new AddEditAnnotationNavigationParameters(null, AnnotationType.LeaderAnnotation) }
        };

        // Navigate to our destination and pass it the parameters.
        RegionManager.RequestNavigate("AnnotationToolTabRegion", "AnnotationToolTabAddView", p);
    }

    private DelegateCommand<AnnotationViewModel> _deleteElevationAnnotationCommand;
    public DelegateCommand<AnnotationViewModel> DeleteElevationAnnotationCommand =>
        _deleteElevationAnnotationCommand ?? (_deleteElevationAnnotationCommand = new DelegateCommand<AnnotationViewModel>(DeleteElevationAnnotation));

    /// <summary>
    /// Async void so it can serve as a command handler; every failure must be caught here because
    /// no caller can observe it.
    /// </summary>
    private async void DeleteElevationAnnotation(AnnotationViewModel note)
    {

        try
        {
            // Thrown rather than returned so the user sees the toast and the error is logged.
            if (ActiveElevation is null)
            {
                throw new ArgumentException("ActiveElevation cannot be null when trying to delete an elevation note.");
            }

            // The view list is trimmed first, then the elevation model, so both agree before
            // processing runs.
            ElevationAnnotations.Remove(note);
            ActiveElevation.Annotations.Remove(note.Model);
            // Marks the elevation dirty so that processing and the job update pick up the removal.
            ActiveElevation.Model.IsDirty = true;
            // The elevation is reprocessed before the job is sent, so the patch carries the
            // processed state.
            await _appService.ProcessActiveElevation();
            await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
        }
        catch (Exception ex)
        {
            // If processing or the update fails, the note is already gone from both lists;
            // renavigating rebuilds the list from the model.
            QuickToaster?.ShowError(("Error deleting note. Please renavigate to the elevation and try again."));
            _errorLogger.Catch(ex, false);
        }
    }
    private DelegateCommand<AnnotationViewModel> _editElevationAnnotationCommand;
    public DelegateCommand<AnnotationViewModel> EditElevationAnnotationCommand =>
        _editElevationAnnotationCommand ?? (_editElevationAnnotationCommand = new DelegateCommand<AnnotationViewModel>(EditElevationNote));

    /// <summary>
    /// A null note does nothing, since the command may fire with no bound item.
    /// </summary>
    private void EditElevationNote(AnnotationViewModel note)
    {
        if (note == null)
        {
            return;
        }

        // Pass parameters to the target VM
        var p = new NavigationParameters
         {
             { "request", new AddEditAnnotationNavigationParameters(note.Model, note.Type) }
         };

        // Navigate to our destination and pass it the parameters.
        RegionManager.RequestNavigate("AnnotationToolTabRegion", "AnnotationToolTabAddView", p);
    }

    /// <summary>
    /// Added to UI visibility
    /// </summary>
    public override void Activate()
    {
        base.Activate();

        if (ActiveElevation != null)
        {
            // The list is rebuilt on every activation so that notes added or edited in the add
            // view show up.
            ElevationAnnotations = new ObservableCollection<AnnotationViewModel>(
                    ActiveElevation.Annotations.Select(a => new AnnotationViewModel(a)).ToList());
        }
    }

    /// <summary>
    /// Disables the add commands while an async action runs.
    /// </summary>
    public override void DisableControlsOnAsyncActionExecute()
    {
        IsEnabledAddCommand = false;
    }

    /// <summary>
    /// Re-enables the add commands after an async action has run.
    /// </summary>
    public override void EnableControlsAfterAsyncActionExecute()
    {
        IsEnabledAddCommand = true;
    }


    /// <summary>
    /// Called when the active elevation changes.
    /// </summary>
    /// <param name="elevationWrapper"></param>
    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        base.OnActiveElevationChanged(elevationWrapper);

        // With no active elevation the list is replaced with an empty one rather than keeping
        // stale notes.
        if (ActiveElevation == null)
        {
            ElevationAnnotations = new ObservableCollection<AnnotationViewModel>();
            return;
        }

        // A new collection is assigned rather than refilled, so bindings get one change
        // notification for the new elevation.
        ElevationAnnotations = new ObservableCollection<AnnotationViewModel>(
                ActiveElevation.Annotations.Select(a => new AnnotationViewModel(a)).ToList());
    }

    /// <summary>
    /// Called when the metadata of the active elevation changes.
    /// </summary>
    protected override void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
        // Adds no behaviour; it only forwards to the base.
        base.OnActiveElevationMetadataChanged(args);
    }


    #endregion Notes Logic

}
