/*
 * View model for the elevation tool tab, which edits the active elevation through an
 * ElevationWrapper and shows the rough-opening width and frame height that processing actually
 * produced. OnActiveElevationChanged and Activate both go through ReinitializeForElevation, which
 * rebuilds the wrapper, looks up its framing system and vendor on the open job, and reads cached
 * metadata. Edits to dimension-related wrapper properties mark the model dirty, reprocess the
 * elevation and patch the job through the API. While the tab is active it listens for
 * ElevationsMetadataGeneratedEvent on the UI thread; Deactivate stops listening.
 */
using Microsoft.Extensions.Logging;
using ValvoTec.Controls.Input;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls.Docking;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Cascades;
using FendeVio.Help;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public class ElevationToolTabViewModel : ActiveToolViewModel, IPaneModel, IWindowManagerAware
{
    public string Header { get; set; } = "Elevation";
    private readonly IAppService _appService;
    private readonly IMessageDialog _messageDialog;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// Wrapper under edit; its PropertyChanged drives reprocessing through
    /// ElevationPropertyChangedHandler.
    /// </summary>
    private ElevationWrapper _elevation;
    private double _actualWidth;
    private double _actualHeight;
    /// <summary>
    /// True when the processed rough-opening width does not equal the compared width.
    /// </summary>
    private bool _isActualWidthDifferent;
    private Vendor _vendor;

    public ElevationToolTabViewModel(IAppService appService, IEventAggregator eventAggregator,
        IMessageDialog messageDialog, ILocalUserSettingsService localUserSettingsService,
        IApiClient apiClient, IErrorLogger errorLogger, IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
    {
        _appService = appService ?? throw new ArgumentNullException(nameof(appService));
        _messageDialog = messageDialog;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        // The tab starts docked at the bottom.
        Position = DockState.DockedBottom;
    }
    public DockState Position { get; set; }
    /// <summary>
    /// Assigned from outside through IWindowManagerAware; the framing system dialog cannot open
    /// while it is null.
    /// </summary>
    public IWindowManager WindowManager { get; set; }

    public ElevationWrapper Elevation
    {
        get => _elevation;
        set
        {
            // The handler is moved from the old wrapper to the new one, so edits on a replaced
            // wrapper no longer trigger reprocessing.
            if (_elevation != null) { _elevation.PropertyChanged -= ElevationPropertyChangedHandler; }
            SetProperty(ref _elevation, value);
            if (_elevation != null) { _elevation.PropertyChanged += ElevationPropertyChangedHandler; }
            // The command's CanExecute depends on Elevation.FramingSystem, so it is re-evaluated
            // whenever the wrapper changes.
            OpenElevationFramingSystemDetailViewCommand.RaiseCanExecuteChanged();
        }
    }

    public double ActualElevationWidth
    {
        get => _actualWidth;
        set => SetProperty(ref _actualWidth, value);
    }

    public double ActualElevationHeight
    {
        get => _actualHeight;
        set => SetProperty(ref _actualHeight, value);
    }
    public bool IsActualWidthDifferent
    {
        get => _isActualWidthDifferent;
        set => SetProperty(ref _isActualWidthDifferent, value);
    }
    public Vendor Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
    }
    /// <summary>
    /// Handler for background metadata generation; as an async void method, any exception is logged
    /// here instead of being rethrown.
    /// </summary>
    private async void OnElevationMetadataChanged(ElevationsMetadataGeneratedEventArgs e)
    {
        try
        {
            if (Elevation == null) return;

            // 1. Find the metadata generation result that matches this specific elevation
            var matchingResult = e.UpdatedMetadataList.FirstOrDefault(m =>
                m != null && m.ElevationId == Elevation.Model.Id);

            // Results for other elevations are ignored.
            if (matchingResult == null) return;

            // 2. Extract the root-level metadata
            var meta = matchingResult.Metadata;
            if (meta == null) return;

            // 3. Update UI properties based on actual root metadata
            ActualElevationWidth = meta.ActualRoughOpeningWidth;
            // FrameHeight is shown as the actual height, next to the rough-opening width.
            ActualElevationHeight = meta.FrameHeight;

            // Compare actual RO width vs. the original width requested by the user
            IsActualWidthDifferent = meta.ActualRoughOpeningWidth != Elevation.OriginalWidth;
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex, true);
        }
    }

    private DelegateCommand _openElevationFramingSystemDetailViewCommand;
    /// <summary>
    /// The command is created lazily on first access and then reused.
    /// </summary>
    public DelegateCommand OpenElevationFramingSystemDetailViewCommand =>
        _openElevationFramingSystemDetailViewCommand ?? (_openElevationFramingSystemDetailViewCommand = new DelegateCommand(OpenElevationFramingSystemDetailView, CanOpenElevationFramingSystemDetailView));
    private bool CanOpenElevationFramingSystemDetailView()
    {
        // Enabled only when the wrapper has a framing system; for example, an elevation whose
        // FrameId matches no framing system on the job leaves it disabled.
        return Elevation?.FramingSystem != null;
    }
    private void OpenElevationFramingSystemDetailView()
    {
        try
        {
            var job = _appService.Job;
            // Each guard throws, and the catch below logs the exception, so a missing job,
            // elevation, frame id or window manager means no dialog is shown.
            if (job == null) { throw new NullReferenceException("job is null. Cannot complete OpenElevationFramingSystemDetailView()"); }
            if (Elevation == null) { throw new NullReferenceException("Elevation is null. Cannot complete OpenElevationFramingSystemDetailView()"); }
            if (Elevation?.Model?.FrameId == null) { throw new NullReferenceException("Frame Id on elevation is null. Cannot complete OpenElevationFramingSystemDetailView()"); }
            if (WindowManager == null) { throw new NullReferenceException("WindowManager is null. Cannot complete OpenElevationFramingSystemDetailView()"); }

            // Opens the elevation's framing system read-only, scoped to the job, with no copy
            // source, and passes the elevation as context.
            var request = new EditFramingSystemNavigationRequest(
                    vendorId: job.VendorId,
                    mode: ModificationMode.ReadOnly,
                    targetScope: ObjectScope.Job,
                    frameId: Elevation.Model.FrameId,
                    copySource: VendorObjectCopySource.None,
                    newAssembly: null,
                    editorToaster: this.Toaster,
                    elevationContext: Elevation.Model
            );

            // The dialog reads the request from the "request" navigation parameter.
            var parameters = new Prism.Regions.NavigationParameters { { "request", request } };
            WindowManager.ShowDialog("EditFramingSystemView", parameters);

        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }
    }

    /// <summary>
    /// Reacts only to properties that affect geometry or quantity; other property changes do
    /// nothing.
    /// </summary>
    private async void ElevationPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Nothing is processed during shutdown, with no job open, or while the wrapper reports
            // validation errors, so invalid input never reaches processing.
            if (_appService.ReadyForShutdown || _appService.Job == null) { return; }
            if (Elevation == null || Elevation.HasErrors) { return; }
            // Do the necessary re-processing to update the drawing, and persist the changes to the elevation and job.
            if (e.PropertyName == nameof(Elevation.Quantity) ||
                e.PropertyName == nameof(Elevation.OriginalHeight) ||
                e.PropertyName == nameof(Elevation.OriginalWidth) ||
                e.PropertyName == nameof(Elevation.NumberOfPanels) ||
                e.PropertyName == nameof(Elevation.CaulkJointTop) ||
                e.PropertyName == nameof(Elevation.CaulkJointRight) ||
                e.PropertyName == nameof(Elevation.CaulkJointBottom) ||
                e.PropertyName == nameof(Elevation.CaulkJointLeft) ||
                e.PropertyName == nameof(Elevation.MakeUnmodifiedPanelsEqual))
            {
                // The model is marked dirty before processing starts.
                Elevation.Model.IsDirty = true;
                // A width change removes generated receptor commands and a height change removes
                // generated vertical splice commands, so reprocessing runs without them.
                if (e.PropertyName == nameof(Elevation.OriginalWidth))
                {
                    SpliceCascades.RemoveGeneratedReceptorCommands(Elevation);
                }
                if (e.PropertyName == nameof(Elevation.OriginalHeight))
                {
                    SpliceCascades.RemoveGeneratedVerticalSpliceCommands(Elevation);
                }
                // Processing completes before the job is sent to the API, so the patch includes
                // the reprocessed elevation.
                await _appService.ProcessElevation(Elevation.Model);
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }
    }

    public override void DisableControlsOnAsyncActionExecute()
    {
    }

    public override void EnableControlsAfterAsyncActionExecute()
    {
    }

    /// <summary>
    /// The base handler runs first. The ids are captured before any step that can fail, so the
    /// logged error carries the job and both elevation ids.
    /// </summary>
    public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        base.OnActiveElevationChanged(elevationWrapper);

        string? previousElevationId = null;
        string? newElevationId = null;
        string? jobId = null;
        try
        {
            previousElevationId = Elevation?.Id;
            newElevationId = elevationWrapper?.Id;
            jobId = _appService.Job?.Id;
            // Without an open job the tab is not reinitialized; the thrown exception is logged
            // with the context dictionary.
            if (jobId == null)
            {
                throw new InvalidOperationException("No job open while calling OnActiveElevationChanged");
            }

            ReinitializeForElevation(elevationWrapper?.Model);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(new Exception("Error in Elevation Tool Tab while handling the change of the active elevation.", ex), true,
                new Dictionary<string, object>
                {
                    { "JobId", jobId },
                    { "OldElevation", previousElevationId },
                    { "NewElevation", newElevationId },
                });
        }
    }
    /// <summary>
    /// A null elevation clears the wrapper and resets the displayed actual width, height and
    /// difference flag.
    /// </summary>
    private void ReinitializeForElevation(Elevation? elevation)
    {
        if (elevation == null)
        {
            Elevation = null;
            ActualElevationWidth = 0;
            IsActualWidthDifferent = false;
            ActualElevationHeight = 0;
            return;
        }

        var job = _appService.Job;

        // A fresh wrapper is built on every call; the Elevation setter moves the change handler
        // onto it.
        Elevation = new ElevationWrapper(elevation);
        // The punch values start equal to the original width and height.
        Elevation.OriginalWidthPunch = Elevation.OriginalWidth;
        Elevation.OriginalHeightPunch = Elevation.OriginalHeight;

        // Raised once while FramingSystem is still unset and again after the lookup, so the
        // command state follows both steps.
        OpenElevationFramingSystemDetailViewCommand.RaiseCanExecuteChanged();

        if (job != null)
        {
            // FirstOrDefault leaves FramingSystem null when no framing system on the job has the
            // elevation's FrameId.
            Elevation.FramingSystem = job.FramingSystems.FirstOrDefault(f => f.Id == elevation.FrameId);
            OpenElevationFramingSystemDetailViewCommand.RaiseCanExecuteChanged();
            // A job without a vendor throws after the framing system is already set; Vendor keeps
            // its previous value and the caller logs the exception.
            if (job.Vendor == null)
            {
                throw new InvalidOperationException("Job.Vendor is null");
            }
            Vendor = job.Vendor;
        }

        // Pull data from the cache (which is updated asynchronously by the background processing)
        var cache = _appService.JobDataCache;
        // The cache is keyed by elevation id; a missing cache, missing entry or entry without
        // metadata resets the displayed values to zero.
        if (cache != null && cache.Elevations.TryGetValue(Elevation.Model.Id, out var dataCache) && dataCache.Metadata != null)
        {
            var metadata = dataCache.Metadata;
            // The elevation's code is written into the cached metadata object itself.
            metadata.Code = Elevation.Model.Code;
            ActualElevationWidth = metadata.ActualRoughOpeningWidth;
            // Here the comparison is against the metadata's own RoughOpeningWidth; for example,
            // 96.5 actual against 96 gives true.
            IsActualWidthDifferent = metadata.ActualRoughOpeningWidth != metadata.RoughOpeningWidth;
            ActualElevationHeight = metadata.FrameHeight;
        }
        else
        {
            ActualElevationWidth = 0;
            IsActualWidthDifferent = false;
            ActualElevationHeight = 0;
        }
    }
    /// <summary>
    /// The metadata subscription is made before reinitializing, so the tab is listening before it
    /// reads the cache. The help context is published last.
    /// </summary>
    public override async void Activate()
    {
        try
        {
            // ThreadOption.UIThread delivers the handler on the UI thread, where it updates bound
            // properties.
            _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnElevationMetadataChanged, ThreadOption.UIThread);

            // Ensure all data is synchronized at activation time
            ReinitializeForElevation(_appService.ActiveElevation?.Model);

            base.Activate();

            // Points the help system at the elevation tool tab page.
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs("/docs/tooltabs-elevation.md", "ToolTabChanged"));
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(new Exception("Error while activating the Elevation Tool Tab.", ex), true);
        }
    }
    public override void Deactivate()
    {
        // After unsubscribing, metadata events no longer update this tab while it is inactive.
        _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Unsubscribe(OnElevationMetadataChanged);
        base.Deactivate();
    }
}
