/*
 * Hosts the drawing of one elevation inside a docking document pane and keeps it in step with the
 * rest of the app through Prism events. OnNavigatedTo receives the elevation, tags the pane, loads
 * drawing settings and draws from the metadata held in the job data cache.
 * DrawIfElevationMetadataAvailable hands off to DrawElevationAsync, which resolves finish, framing
 * system and glass colors, generates entities and publishes DrawingFinishedEvent. Opening
 * subscribes the handlers that redraw, toggle hints and apply cut-list or glass highlights, and
 * Closed removes every one of them, so the two must be paired. Pending highlight keys are kept as
 * state so they can be applied again after metadata is regenerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using ValvoTec.Controls;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Telerik.Windows.Data;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core.Drawing;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.MeasureTool;
using FendeVio.Modules.Main.UI.Settings;
using FendeVio.UI.Common.UI;
using JetBrains.Annotations;
using FendeVio.Core.Services;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Docking;
using System.Windows.Media;
using FendeVio.Core;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Reports.Data;
using Telerik.ReportViewer.Wpf;

namespace FendeVio.Modules.Main.UI.Editor
{
    /// <summary>
    /// Combines Prism navigation, document-pane and active-awareness so a docking host can open,
    /// activate and close one elevation drawing per pane; it reacts to no events until Opening
    /// runs.
    /// </summary>
    public class ElevationDrawingViewModel : BindableBase, INavigationAware, IDocumentPaneModel, IActiveAware, IToasterAware
    {
        /// <summary>
        /// Event bus used both to publish drawing and active-elevation events and to receive
        /// settings, metadata, hint and highlight events between Opening and Closed.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalUserSettingsService _localUserSettingsService;
        /// <summary>
        /// Holds the interactive behaviors attached to the drawing; the measure tool and both
        /// highlight overlays go through it.
        /// </summary>
        private readonly IDrawingBehaviorsService _drawingBehaviorsService;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Used by DrawElevationAsync to fetch glass types, whose display colors feed the color map
        /// passed to drawing generation.
        /// </summary>
        private readonly IApiClient _apiClient;
        
        /// <summary>
        /// Key of the cut-list entry whose region should currently be highlighted, or null if no highlight is desired.
        /// Updated by OnCutListItemSelectedForHighlight. Re-applied after the drawing is regenerated from new metadata.
        /// </summary>
        private string? _pendingHighlightKey;

        /// <summary>
        /// Behavior type tag for the cut-list highlight overlay so it can be cleared independently
        /// of other transient highlights without disturbing them.
        /// </summary>
        private const string CutListHighlightType = "CutListHighlight";

        /// <summary>
        /// Behavior type tag for the glass-cut highlight overlay, kept independent so a glass
        /// selection doesn't blow away an active cut-list highlight (and vice versa).
        /// </summary>
        private const string GlassCutHighlightType = "GlassCutHighlight";

        /// <summary>Key of the glass order currently being highlighted in the drawing, or null if none.</summary>
        private string? _pendingGlassCutHighlightKey;

        /// <summary>Elevation ID the active glass highlight belongs to.</summary>
        private string? _pendingGlassCutHighlightElevationId;

        /// <summary>
        /// Hint text shown while the measure tool is attached; AddMeasureToolBehavior puts it into
        /// HintMessage and RemoveMeasureToolBehavior clears it.
        /// </summary>
        private const string MeasureHintMessage = "Click to add measure points.\r\nEsc = Undo last point or exit\r\nC = Copy total\r\nHold Ctrl = Disable snap\r\nHold Z = Lock Y\r\nHold X = Lock X";

        /// <summary>
        /// Only stores injected services and seeds two settings-driven values; event subscriptions
        /// are made in Opening, not here.
        /// </summary>
        public ElevationDrawingViewModel(IEventAggregator eventAggregator, IMessageDialog messageDialog, IAppService appService,
            IUserSettingsService userSettingsService, ILocalUserSettingsService localUserSettingsService,
            IDrawingBehaviorsService drawingBehaviorsService, IErrorLogger errorLogger, IApiClient apiClient)
        {
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _appService = appService;
            _userSettingsService = userSettingsService;
            _localUserSettingsService = localUserSettingsService;
            _drawingBehaviorsService = drawingBehaviorsService;
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            // Both values come from roaming settings; when those settings are null the font size
            // falls back to Standard and the flag to false.
            ApplyMeasureReadoutFontSize();
            ExportInvisibleLayers = _userSettingsService.RoamingUserSettings?.EditorSettings.ExportInvisibleLayers ?? false;
        }

        /// <summary>
        /// When true, generated drawings include entities from layers marked as
        /// invisible.
        /// </summary>
        public bool ExportInvisibleLayers
        {
            get => _exportInvisibleLayers;
            private set => SetProperty(ref _exportInvisibleLayers, value);
        }

        private bool _exportInvisibleLayers;

        /// <summary>
        /// Stores the new settings before any check, so a later draw uses them even when no redraw
        /// is requested or no elevation is loaded yet.
        /// </summary>
        private void OnDrawingSettingsChanged(DrawingSettingsChangedEventArgs args)
        {
            try
            {
                RoamingDrawingSettings = args.DrawingSettings;
                
                if (Elevation == null) return;

                // Redraws only when the event asks for it and the job cache exists with at least
                // one elevation; a null cache makes the lifted comparison false, so nothing is
                // drawn.
                if (args.ShouldRedraw &&
                    _appService.JobDataCache?.Elevations.Count(x => true) > 0)
                {
                    var elevationDataCache = GetElevationDataCache(Elevation.Id);
                    DrawIfElevationMetadataAvailable(elevationDataCache.Metadata);
                }
            }
            catch (Exception e)
            {
                // Any failure in lookup or redraw is handed to the error logger so it does not
                // escape back into the event publisher.
                _errorLogger.Catch(e, false);
            }
        }

        /// <summary>
        /// Looks up the cache entry for an elevation ID; throws when the job cache or Elevation is
        /// null, or when the ID is missing or maps to null, so every caller wraps it in a
        /// try/catch.
        /// </summary>
        private ElevationDataCache GetElevationDataCache(string elevationId)
        {
            if (_appService.JobDataCache == null)
                throw new InvalidOperationException("Cannot get elevation data cache because the application job cache is currently null");
            if (Elevation == null)
                throw new Exception("An elevation must first be assigned to the ElevationDrawingViewModel before getting its data cache");
            
            if (!_appService.JobDataCache.Elevations.TryGetValue(elevationId, out var elevationDataCache) ||
                elevationDataCache == null)
                throw new Exception($"Elevation with ID '{Elevation.Id}' is missing from the job data cache");
            

            return elevationDataCache;
        }
        
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged,
        /// unlike the SetProperty-based properties around it.
        /// </summary>
        public RoamingDrawingSettings? RoamingDrawingSettings
        {
            get => _roamingDrawingSettings;
            set
            {
                _roamingDrawingSettings = value;
                RaisePropertyChanged(nameof(RoamingDrawingSettings));
            }
        }
        
        private RoamingDrawingSettings? _roamingDrawingSettings;


        /// <summary>
        /// Stores the fraction/decimal choice published by FractionDecimalChangedEvent; Opening
        /// seeds the same field from local settings.
        /// </summary>
        private void IsFractionHandler(bool obj)
        {
            _isFraction = obj;
        }

        private bool _isFraction;

        #region IActiveAware

        /// <summary>
        /// Adding a handler throws NotSupportedException and removing one does nothing, so
        /// activation changes can only be observed through IsActive's property-change notification.
        /// </summary>
        public event EventHandler? IsActiveChanged
        {
            add => throw new NotSupportedException();
            remove
            {
            }
        }

        /// <summary>
        /// When the pane becomes active while showing an elevation other than the app's active one,
        /// publishes ActiveElevationChangedEvent so the app follows the focused tab.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                SetProperty(ref _isActive, value);
                // The comparison with ActiveElevation prevents republishing when the app already
                // points at this elevation, for example when the same tab is activated again.
                if (_isActive && Elevation != null && _appService.ActiveElevation != Elevation)
                {
                    _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(Elevation);
                }
            }
        }

        private bool _isActive;

        #endregion

        #region IDocumentPaneModel

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _title = "<Unset>";

        /// <summary>
        /// Mirrors the IsActive setter, so whichever of IsActive and Elevation is set last, an
        /// active pane ends with the app pointing at this elevation.
        /// </summary>
        public ElevationWrapper? Elevation
        {
            get => _elevation;
            set
            {
                SetProperty(ref _elevation, value);
                if (IsActive && _elevation != null && _appService.ActiveElevation != Elevation)
                {
                    _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(Elevation);
                }
            }
        }
        
        private ElevationWrapper? _elevation;

        #endregion

        /// <summary>
        /// Replaced wholesale by DrawElevationAsync with each newly generated drawing rather than
        /// edited in place.
        /// </summary>
        public ObservableEntityList? Entities
        {
            get => _entities;
            set => SetProperty(ref _entities, value);
        }

        private ObservableEntityList? _entities;

        /// <summary>
        /// Carries the resetZoom argument of the draw that produced the current Entities.
        /// </summary>
        public bool ResetZoomOnEntityUpdate
        {
            get => _resetZoomOnEntityUpdate;
            set => SetProperty(ref _resetZoomOnEntityUpdate, value);
        }

        private bool _resetZoomOnEntityUpdate;

        public string? HintMessage
        {
            get => _hintMessage;
            set => SetProperty(ref _hintMessage, value);
        }

        private string? _hintMessage;

        /// <summary>
        /// When true, the measure readout card is displayed in the drawing corner.
        /// Driven independently of <see cref="IsHintVisible"/>.
        /// </summary>
        public bool IsMeasureReadoutVisible
        {
            get => _isMeasureReadoutVisible;
            set => SetProperty(ref _isMeasureReadoutVisible, value);
        }

        private bool _isMeasureReadoutVisible;

        /// <summary>
        /// Readout text mirrored from <see cref="MeasurementToolBehavior.ReadoutChanged"/>.
        /// Null when there is nothing to display.
        /// </summary>
        public string? MeasureReadoutText
        {
            get => _measureReadoutText;
            set => SetProperty(ref _measureReadoutText, value);
        }

        private string? _measureReadoutText;

        /// <summary>
        /// Typographic point size for the measure readout, taken from
        /// <see cref="MeasureToolFontSizeExtensions.ToPoints"/> for the user's roaming setting.
        /// </summary>
        public double MeasureReadoutFontSize
        {
            get => _measureReadoutFontSize;
            set => SetProperty(ref _measureReadoutFontSize, value);
        }

        /// <summary>
        /// Starts at the Standard point size; the constructor overwrites it straight away with the
        /// user's roaming setting.
        /// </summary>
        private double _measureReadoutFontSize = MeasureToolFontSizeExtensions.ToPoints(MeasureToolFontSize.Standard);
        
        public bool IsHintExpanded
        {
            get => _isHintExpanded;
            set => SetProperty(ref _isHintExpanded, value);
        }

        private bool _isHintExpanded;

        public bool IsHintVisible
        {
            get => _isHintVisible;
            set => SetProperty(ref _isHintVisible, value);
        }

        private bool _isHintVisible;

        /// <summary>
        /// Set only around OnNavigatedTo and cleared in its finally block, even when loading
        /// throws.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private bool _isBusy;
        
        public bool ShowDrawingControls
        {
            get => _showDrawingControls;
            set => SetProperty(ref _showDrawingControls, value);
        }
        
        private bool _showDrawingControls;

        public List<DrawingSelectionButton> DrawingControls
        {
            get => _drawingControls;
            set => SetProperty(ref _drawingControls, value);
        }

        private List<DrawingSelectionButton> _drawingControls;

        public string? BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        private string? _busyMessage;

        public bool EnabledSaving
        {
            get => _enabledSaving;
            set => SetProperty(ref _enabledSaving, value);
        }

        private bool _enabledSaving;

        /// <summary>
        /// Prism reuses this instance only when the navigation parameters carry a "target" that is
        /// this exact object; a request with no target or another object gets a new view model.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            object? target = navigationContext.Parameters.GetValue<object>("target");

            return target is not null && ReferenceEquals(this, target);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Loads an elevation into the pane in order: title and Elevation, pane tag, cleared
        /// entities, drawing settings, first draw, then hint state; any failure is shown in a
        /// dialog.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            BusyMessage = "Loading...";
            IsBusy = true;
            try
            {
                // Expects an "elevation" parameter of type ElevationWrapper; a missing or
                // differently typed value throws and lands in the catch below.
                var elevation = (ElevationWrapper)navigationContext.Parameters["elevation"];
                Title = Models.Elevation.GetMarkAndDescription(elevation.Model);
                Elevation = elevation;
                
                // Stamp the underlying RadPane with a per-elevation serialization tag so the
                // docking layout save/restore does not confuse it with another elevation's pane.
                try
                {
                    // Finds the view whose DataContext is this instance and walks up to its
                    // RadPane; any failure here is swallowed so tagging can never stop the
                    // elevation from loading.
                    var thisView = navigationContext.NavigationService.Region.Views
                        .OfType<ElevationDrawingView>()
                        .FirstOrDefault(v => ReferenceEquals(v.DataContext, this));
                    if (thisView != null)
                    {
                        var pane = FindParent<Telerik.Windows.Controls.RadPane>(thisView);
                        // The tag embeds the elevation ID, so an elevation with ID 42 gets the tag
                        // "Elevation_42".
                        if (pane != null)
                            Telerik.Windows.Controls.RadDocking.SetSerializationTag(pane, $"Elevation_{elevation.Id}");
                    }
                }
                catch {}
                
                // Clears the previous drawing first; the null-conditional covers a pane that has
                // never drawn.
                Entities?.Clear();
                // DrawElevationAsync uses RoamingDrawingSettings whenever it is set, so loading it
                // here decides which settings the first draw of this elevation uses.
                RoamingDrawingSettings = _userSettingsService.RoamingUserSettings.GetDrawingSettings();
                
                var elevationDataCache = GetElevationDataCache(Elevation.Id);
                // DrawIfElevationMetadataAvailable is async void, so this call can return once the
                // draw first awaits and the finally block may clear IsBusy before the new entities
                // arrive.
                DrawIfElevationMetadataAvailable(elevationDataCache.Metadata);
                
                // Writes the backing field directly, so loading raises no change notification and
                // publishes no ActiveElevationChangedEvent; activation comes later through
                // IsActive.
                _isActive = false;
                LoadHintSettings();
            }
            catch (Exception e)
            {
                _messageDialog.ShowException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void UpdateTitle(Models.Elevation elevation)
        {
            Title = Models.Elevation.GetMarkAndDescription(elevation);
        }

        /// <summary>
        /// Reads the saved expand state, defaulting to expanded when nothing is stored; the cast
        /// expects the stored value to be a bool.
        /// </summary>
        private void LoadHintSettings()
        {
            IsHintExpanded = (bool) _localUserSettingsService.LoadLocalSetting("IsHintExpanded", true);
        }

        /// <summary>
        /// Handler for ToolTabDeactivatedEvent and ForceHideHintEvent, and also the last step of
        /// RemoveMeasureToolBehavior.
        /// </summary>
        public void HideHintMessage()
        {
            IsHintVisible = false;
            HintMessage = string.Empty;
        }
        
        /// <summary>
        /// Handler for ToolTabActivatedEvent and ForceShowHintEvent: a null hint hides the banner,
        /// while an empty string still shows it.
        /// </summary>
        public void ShowHintMessage(ToolTabActivatedEventArgs obj)
        {
            HintMessage = obj.HintMessage;
            if (HintMessage != null)
            {
                IsHintVisible = true;
            }
            else
            {
                IsHintVisible = false;
            }
        }

        /// <summary>
        /// Metadata can arrive for many elevations at once; only the entry whose ElevationId
        /// matches this pane is used, and nothing happens while the elevation reports errors.
        /// </summary>
        private void OnElevationMetadataGenerated(ElevationsMetadataGeneratedEventArgs e)
        {
            try
            {
                if (this.Elevation == null) return;
                if (!this.Elevation.HasErrors)
                {
                    var appliedMetadata = e.UpdatedMetadataList.FirstOrDefault(m => m != null && m.ElevationId == this.Elevation.Id);
                    if (appliedMetadata != null && appliedMetadata.Metadata != null)
                    {
                        DrawIfElevationMetadataAvailable(appliedMetadata.Metadata);
                        // Both highlights are looked up again from the job cache right after the
                        // draw is started, not after it finishes; a key that no longer resolves
                        // clears its overlay.
                        ApplyCutListHighlight();
                        ApplyGlassCutHighlight();
                    }
                }
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception);
            }
        }

        /// <summary>
        /// Redraws from cached metadata only when the event asks for it and names this pane's
        /// elevation; unlike GetElevationDataCache, a missing cache entry is skipped without
        /// throwing.
        /// </summary>
        private void OnElevationGlassUpdatedEvent(ElevationGlassUpdatedEventArgs args)
        {
            try
            {
                if (!args.ShouldRedraw)
                    return;

                var jobDataCache = _appService.JobDataCache;
                if (jobDataCache == null)
                    return;

                // Read once into a local so the null check, the ID comparison and the lookup all
                // use the same value.
                var elevation = Elevation;
                if (elevation == null)
                    return;

                if (elevation.Id == args.ElevationId &&
                    jobDataCache.Elevations.TryGetValue(elevation.Id, out var elevationDataCache))
                {
                    DrawIfElevationMetadataAvailable(elevationDataCache.Metadata);
                }
            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception);
            }
        }

        /// <summary>
        /// Callers cannot await this async void method, so DrawElevationAsync catches and logs its
        /// own errors; null metadata means nothing is drawn and the current entities stay.
        /// </summary>
        private async void DrawIfElevationMetadataAvailable(ElevationMetadata elevationMetadata, bool resetZoom = true)
        {
            if (elevationMetadata == null)
                return;

            await DrawElevationAsync(elevationMetadata, resetZoom);
        }

        /// <summary>
        /// Only publishes an event; this class keeps no vertical-selection state, so the
        /// subscribers of AddSelectedVerticalEvent do the work.
        /// </summary>
        public void AddSelectedVertical()
        {
            _eventAggregator.GetEvent<AddSelectedVerticalEvent>().Publish();
        }
        
        public void CancelVerticalSelection()
        {
            // Publish event so vertical lines behavior can cancel its selection
            _eventAggregator.GetEvent<CancelVerticalSelectionEvent>().Publish();
        }
        
        /// <summary>
        /// Publishes the merge selection-cancel event.
        /// </summary>
        public void CancelMergeSelection()
        {
            _eventAggregator.GetEvent<CancelMergeSelectionEvent>().Publish();
        }
        
        /// <summary>
        /// Created on first access and then reused, so bindings always see the same command
        /// instance.
        /// </summary>
        public DelegateCommand ExpandHintCommand =>
            _expandHintCommand ?? (_expandHintCommand = new DelegateCommand(ExpandHintCommandAction));

        private DelegateCommand? _expandHintCommand;

        /// <summary>
        /// Saved locally so the next LoadHintSettings restores it; a failed save is reported as an
        /// error toast built by CreateShowErrorAction.
        /// </summary>
        private void ExpandHintCommandAction()
        {
            IsHintExpanded = true;
            
            _localUserSettingsService.SaveLocalSetting("IsHintExpanded", IsHintExpanded, CreateShowErrorAction(Toaster));
        }
        
        public DelegateCommand CollapseHintCommand =>
            _collapseHintCommand ?? (_collapseHintCommand = new DelegateCommand(CollapseHintCommandAction));

        private DelegateCommand? _collapseHintCommand;

        /// <summary>
        /// Same flow as ExpandHintCommandAction, storing false instead of true.
        /// </summary>
        private void CollapseHintCommandAction()
        {
            IsHintExpanded = false;
            
            _localUserSettingsService.SaveLocalSetting("IsHintExpanded", IsHintExpanded, CreateShowErrorAction(Toaster));
        }
        
        /// <summary>
        /// Builds the error callback passed to local-setting saves: it shows the message as an
        /// error toast that freezes while the mouse is over it, and clicking the toast sends the
        /// exception to the error logger and closes it.
        /// </summary>
        public Action<string, Exception?> CreateShowErrorAction(Notifier toaster)
        {
            return (string msg, Exception ex) =>
            {
                toaster.ShowError(msg, new MessageOptions
                {
                    FreezeOnMouseEnter = true,
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (n) =>
                    {
                        _errorLogger.Catch2(ex);
                        n.Close();
                    }
                });
            };
        }

        /// <summary>
        /// Validates Elevation and Job, settles drawing settings, forces zero precision for metric
        /// vendors, resolves finish and framing system, merges glass colors, generates entities,
        /// replaces Entities and publishes DrawingFinishedEvent; any failure is logged and the
        /// previous entities remain shown.
        /// </summary>
        private async Task DrawElevationAsync(ElevationMetadata elevationMetadata, bool resetZoom)
        {
            try
            {
                if (this.Elevation == null)
                    throw new InvalidOperationException("Cannot draw the elevation because the Elevation property is null.");

                var job = _appService.Job;
                if (job == null)
                    throw new InvalidOperationException("Cannot draw the elevation because the Job property of the AppService is null.");
                
                // Uses the pane's current settings if set, otherwise loads the roaming ones, and
                // stores them back so later draws reuse the same object.
                var drawingSettings = RoamingDrawingSettings ?? _userSettingsService.RoamingUserSettings
                    .GetDrawingSettings();
                RoamingDrawingSettings = drawingSettings;

                // Creates default settings on demand so the precision assignment below always has
                // a target.
                if (Elevation.Model.Settings == null)
                    Elevation.Model.Settings = new ElevationSettings();
                
                if (job.Vendor.IsMetric)
                {
                    Elevation.Model.Settings.Precision = 0; // vendor is in metric, show whole number mm
                }

                var drawingService = new DrawingService();
                if (job?.Vendor == null)
                    throw new InvalidOperationException("Cannot draw the elevation because the Vendor property of the job is null.");
                
                var isMetric = job.Vendor.IsMetric;
                // Reads FrameId, FinishId and Code from the cached model; framingSystem is null
                // when no job framing system has a matching Id.
                var elevation = GetElevationDataCache(Elevation.Id).Model;
                var framingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);
                
                Finish? finish;
                // An elevation without its own FinishId uses the job's default finish, which must
                // exist; one with a FinishId must match an entry in job.Finishes or the null check
                // below throws.
                if (elevation.FinishId is null)
                {
                    if (job.Finish is null) 
                        throw new NullReferenceException("job.Finish is null");
                    finish = job.Finish;
                }
                else
                {
                    finish = job.Finishes.FirstOrDefault(f => f.Id == elevation.FinishId);
                }
                
                if (finish is null) 
                    throw new NullReferenceException("The finished referenced by the elevation is no longer in the job's finishes list.");
                
                // The resolved finish name is what goes into the metadata's FramingSystemColor.
                elevationMetadata.FramingSystemColor = finish.Name;
                        
                Elevation.FramingSystem = framingSystem;
                elevationMetadata.Code = elevation.Code;
                
                // Get glass order colors from API to use in drawing
                var glassTypeColors = new Dictionary<string, System.Drawing.Color>();
                // The color map is filled in two passes: API glass types that have a display color
                // first, then team settings, whose entries overwrite API colors with the same key.
                // Example: API gives type A red and team settings give A blue, so A is drawn blue.
                var glassTypes = await _apiClient.GlassTypes.GetAllAsync();
                if (glassTypes != null)
                {
                    foreach (var gt in glassTypes.Where(g => g.DisplayColor.HasValue))
                    {
                        glassTypeColors[gt.Id] = gt.DisplayColor.Value;
                    }
                }
                // Team settings also supply the handing convention passed below; when they are
                // null the draw uses HandingConvention.Legacy.
                var teamWbpSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                var sharedSettings = teamWbpSettings?.PredefinedGlassTypeColors;
                if (sharedSettings != null)
                {
                    foreach (var kvp in sharedSettings)
                    {
                        glassTypeColors[kvp.Key] = kvp.Value;
                    }
                }
                
                // Sashes are always excluded from this drawing, and invisible-layer entities are
                // included only when ExportInvisibleLayers is true.
                var entities = drawingService.GenerateDrawing(elevationMetadata, isMetric, job, drawingSettings, glassTypeColors, includeSashes: false, handing: teamWbpSettings?.HandingConvention ?? HandingConvention.Legacy, exportInvisibleLayers: this.ExportInvisibleLayers);
                // Set before Entities is replaced, so it already holds this draw's value when the
                // Entities change notification fires.
                ResetZoomOnEntityUpdate = resetZoom;
                // The DrawingFinishedEvent published next carries a new list built from the same
                // generated entities, separate from the Entities collection.
                Entities = new ObservableEntityList(entities);

                // Publish the DrawingFinishedEvent with the generated entities
                _eventAggregator.GetEvent<DrawingFinishedEvent>().Publish(new DrawingFinishedEventArgs(entities.ToList()));
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
        }

        /// <summary>
        /// Attaches the measure tool only when none is attached and a job is loaded; all other
        /// drawing behaviors are removed first, so measuring replaces any active tool, and a second
        /// call does nothing.
        /// </summary>
        public void AddMeasureToolBehavior()
        {
            if (this.Behavior == null && _appService.Job is not null)
            {
                this.Behavior = new MeasurementToolBehavior(Toaster);
                // When the behavior raises EscapePressed, the tool is detached through
                // RemoveMeasureToolBehavior.
                this.Behavior.EscapePressed += Behavior_EscapePressed;
                // ReadoutChanged is assigned rather than added to, so this replaces any earlier
                // callback instead of stacking handlers.
                this.Behavior.ReadoutChanged = OnMeasureReadoutChanged;
                _drawingBehaviorsService.RemoveAll();
                _drawingBehaviorsService.AddBehavior(Behavior);
                HintMessage = MeasureHintMessage;
                IsHintVisible = true;
            }
        }
        
        /// <summary>
        /// Unhooks both callbacks before removing the behavior so it can no longer reach this view
        /// model; the readout and hint are reset even when no tool was attached.
        /// </summary>
        public void RemoveMeasureToolBehavior()
        {
            if (this.Behavior != null)
            {
                this.Behavior.EscapePressed -= Behavior_EscapePressed;
                this.Behavior.ReadoutChanged = null;
                _drawingBehaviorsService.RemoveBehavior(Behavior);
                Behavior = null;
            }
            IsMeasureReadoutVisible = false;
            MeasureReadoutText = null;
            HideHintMessage();
        }

        /// <summary>
        /// Null or empty text hides the readout card; any other text shows it.
        /// </summary>
        private void OnMeasureReadoutChanged(string? text)
        {
            MeasureReadoutText = text;
            IsMeasureReadoutVisible = !string.IsNullOrEmpty(text);
        }
        
        /// <summary>
        /// Handles EditorSettingsUpdatedEvent on the UI thread and always refreshes the readout
        /// font size, whatever else changed.
        /// </summary>
        private void OnEditorSettingsUpdated(RoamingUserSettings settings)
        {
            ApplyMeasureReadoutFontSize(settings);

            // Pick up roaming changes to the invisible-layer export override and
            // redraw only if the value actually changed, so unrelated editor
            // setting saves do not trigger a needless regeneration.
            var newValue = settings.EditorSettings.ExportInvisibleLayers;
            // Compared before assignment, because afterwards both sides would be equal. Example:
            // false to true sets changed; true to true leaves it false and skips the redraw.
            var changed = ExportInvisibleLayers != newValue;
            ExportInvisibleLayers = newValue;

            if (!changed || Elevation == null)
                return;

            try
            {
                // Same guard as OnDrawingSettingsChanged: a null or empty job cache skips the
                // redraw.
                if (_appService.JobDataCache?.Elevations.Count(x => true) > 0)
                {
                    var elevationDataCache = GetElevationDataCache(Elevation.Id);
                    DrawIfElevationMetadataAvailable(elevationDataCache.Metadata);
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, false);
            }
        }

        /// <summary>
        /// Reads the roaming measure-tool font size and stores it in
        /// <see cref="MeasureReadoutFontSize"/> as a typographic point value.
        /// </summary>
        /// <param name="settings">
        /// Optional explicit settings to apply. When <c>null</c> the live
        /// <see cref="IUserSettingsService.RoamingUserSettings"/> value is used.
        /// </param>
        private void ApplyMeasureReadoutFontSize(RoamingUserSettings? settings = null)
        {
            var roamingSettings = settings ?? _userSettingsService.RoamingUserSettings;
            // A null settings object falls back to Standard before being converted to points.
            MeasureReadoutFontSize = (roamingSettings?.EditorSettings.MeasureToolFontSize ?? MeasureToolFontSize.Standard).ToPoints();
        }

        private void Behavior_EscapePressed(object? sender, EventArgs e)
        {
            RemoveMeasureToolBehavior();
        }
        
        /// <summary>
        /// Holds the attached measure tool; null means none is attached, which
        /// AddMeasureToolBehavior checks before creating one.
        /// </summary>
        public MeasurementToolBehavior? Behavior { get; set; }
        /// <summary>
        /// Notifier assigned from outside; the measure tool receives it on creation and the hint
        /// commands pass it to CreateShowErrorAction each time they run.
        /// </summary>
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }
        /// <summary>
        /// Walks up the visual tree and returns source itself if it is already a V, else the
        /// nearest V ancestor, or null once the root is passed.
        /// </summary>
        private static V? FindParent<V>(System.Windows.DependencyObject source) where V : System.Windows.DependencyObject
        {
            while (source != null && !(source is V))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            return source as V;
        }
        
        /// <summary>
        /// Tear-down counterpart of Opening: detaches the measure tool, forgets pending highlights
        /// and unsubscribes each of the twelve handlers Opening subscribed, so a closed pane stops
        /// reacting to events.
        /// </summary>
        public void Closed()
        {
            RemoveMeasureToolBehavior();
            _pendingHighlightKey = null;
            _pendingGlassCutHighlightKey = null;
            _pendingGlassCutHighlightElevationId = null;
            _eventAggregator.GetEvent<ElevationDetailsChangedEvent>().Unsubscribe(UpdateTitle);
            _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>().Unsubscribe(OnEditorSettingsUpdated);
            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Unsubscribe(IsFractionHandler);
            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Unsubscribe(OnDrawingSettingsChanged);
            _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Unsubscribe(OnElevationMetadataGenerated);
            _eventAggregator.GetEvent<ElevationGlassUpdatedEvent>().Unsubscribe(OnElevationGlassUpdatedEvent);
            _eventAggregator.GetEvent<ToolTabActivatedEvent>().Unsubscribe(ShowHintMessage);
            _eventAggregator.GetEvent<ToolTabDeactivatedEvent>().Unsubscribe(HideHintMessage);
            _eventAggregator.GetEvent<ForceShowHintEvent>().Unsubscribe(ShowHintMessage);
            _eventAggregator.GetEvent<ForceHideHintEvent>().Unsubscribe(HideHintMessage);
            _eventAggregator.GetEvent<CutListItemSelectedForHighlightEvent>().Unsubscribe(OnCutListItemSelectedForHighlight);
            _eventAggregator.GetEvent<GlassCutItemSelectedForHighlightEvent>().Unsubscribe(OnGlassCutItemSelectedForHighlight);
        }
        
        /// <summary>
        /// Clears leftover drawing behaviors, refreshes local and roaming settings, then subscribes
        /// handlers; the editor-settings and both highlight handlers are marshalled to the UI
        /// thread.
        /// </summary>
        public void Opening()
        {
            _drawingBehaviorsService.RemoveAll();
            // A stored value equal to the Fraction name sets the flag and any other value clears
            // it; with nothing stored the default is Fraction, so the flag is set.
            _isFraction = ((string)_localUserSettingsService.LoadLocalSetting("fractionSetting", nameof(DimensionMeasurmentFormat.Fraction)) == nameof(DimensionMeasurmentFormat.Fraction)) ? true : false;
            ApplyMeasureReadoutFontSize();
            ExportInvisibleLayers = _userSettingsService.RoamingUserSettings?.EditorSettings.ExportInvisibleLayers ?? false;
            _eventAggregator.GetEvent<ElevationDetailsChangedEvent>().Subscribe(UpdateTitle);
            _eventAggregator.GetEvent<EditorSettingsUpdatedEvent>().Subscribe(OnEditorSettingsUpdated,
                ThreadOption.UIThread);
            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe(IsFractionHandler);
            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Subscribe(OnDrawingSettingsChanged);
            _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnElevationMetadataGenerated);
            _eventAggregator.GetEvent<ElevationGlassUpdatedEvent>().Subscribe(OnElevationGlassUpdatedEvent);
            _eventAggregator.GetEvent<ToolTabActivatedEvent>().Subscribe(ShowHintMessage);
            _eventAggregator.GetEvent<ToolTabDeactivatedEvent>().Subscribe(HideHintMessage);
            _eventAggregator.GetEvent<ForceShowHintEvent>().Subscribe(ShowHintMessage);
            _eventAggregator.GetEvent<ForceHideHintEvent>().Subscribe(HideHintMessage);
            _eventAggregator.GetEvent<CutListItemSelectedForHighlightEvent>()
                .Subscribe(OnCutListItemSelectedForHighlight, ThreadOption.UIThread);
            _eventAggregator.GetEvent<GlassCutItemSelectedForHighlightEvent>()
                .Subscribe(OnGlassCutItemSelectedForHighlight, ThreadOption.UIThread);
        }


        /// <summary>
        /// Handles <see cref="CutListItemSelectedForHighlightEvent"/>.
        /// Empty key (or empty elevation id) clears the highlight; a matching elevation highlights
        /// the region of the named cut-list item on top of the drawing.
        /// </summary>
        private void OnCutListItemSelectedForHighlight(CutListItemSelectedForHighlightArgs args)
        {
            if (string.IsNullOrEmpty(args.Key) || string.IsNullOrEmpty(args.ElevationId))
            {
                _pendingHighlightKey = null;
                _drawingBehaviorsService.ClearHighlights(CutListHighlightType);
                return;
            }

            // Ignore selections targeting a different elevation's drawing tab.
            if (Elevation == null || args.ElevationId != Elevation.Id)
                return;

            // Stored so ApplyCutListHighlight can apply it again after the next metadata
            // regeneration.
            _pendingHighlightKey = args.Key;
            ApplyCutListHighlight();
        }

        /// <summary>
        /// Looks up and applies the cut-list highlight overlay for <see cref="_pendingHighlightKey"/>.
        /// No-op when no key is pending. When the key cannot be resolved the overlay is cleared.
        /// </summary>
        private void ApplyCutListHighlight()
        {
            // Does nothing until a key has been selected or after it was cleared.
            if (_pendingHighlightKey == null || Elevation == null)
                return;

            try
            {
                // GetElevationDataCache can throw; the catch below then leaves the overlay as it
                // was.
                var cache = GetElevationDataCache(Elevation.Id);
                // A key that is found but maps to a null region is treated like a missing key and
                // clears the overlay.
                if (cache.CutListRegionMap.TryGetValue(_pendingHighlightKey, out var region) && region != null)
                {
                    _drawingBehaviorsService.HighlightRegions(new[] { region }, CutListHighlightType);
                }
                else
                {
                    _drawingBehaviorsService.ClearHighlights(CutListHighlightType);
                }
            }
            catch
            {
                // Best-effort: highlight is a UI nicety and must never break the drawing redraw flow.
            }
        }

        /// <summary>
        /// Handles a glass-order selection: remembers the selected key for this elevation and
        /// highlights the matching lite's <see cref="MetaLite.DaylightOpeningRegion"/>.
        /// The empty-key branch clears the overlay when the selection is reset.
        /// </summary>
        private void OnGlassCutItemSelectedForHighlight(GlassCutItemSelectedForHighlightArgs args)
        {
            if (string.IsNullOrEmpty(args.Key) || string.IsNullOrEmpty(args.ElevationId))
            {
                _pendingGlassCutHighlightKey = null;
                _pendingGlassCutHighlightElevationId = null;
                _drawingBehaviorsService.ClearHighlights(GlassCutHighlightType);
                return;
            }

            // Ignore selections targeting a different elevation's drawing tab.
            if (Elevation == null || args.ElevationId != Elevation.Id)
                return;

            // The elevation ID is stored alongside the key and, like it, is reset when the
            // selection is cleared or the pane closes.
            _pendingGlassCutHighlightKey = args.Key;
            _pendingGlassCutHighlightElevationId = args.ElevationId;
            ApplyGlassCutHighlight();
        }

        /// <summary>
        /// Resolves the <see cref="MetaLite"/> for <see cref="_pendingGlassCutHighlightKey"/> and
        /// applies its <see cref="MetaLite.DaylightOpeningRegion"/> as a transient highlight. Best-effort:
        /// a stale key just clears the overlay.
        /// </summary>
        private void ApplyGlassCutHighlight()
        {
            // Does nothing until a glass key has been selected or after it was cleared.
            if (_pendingGlassCutHighlightKey == null || Elevation == null)
                return;

            try
            {
                var cache = GetElevationDataCache(Elevation.Id);
                // Takes the first lite whose Key matches; null metadata, no match or a lite
                // without a daylight-opening region all clear the overlay.
                var meta = cache.Metadata?.Lites.FirstOrDefault(l => l.Key == _pendingGlassCutHighlightKey);
                if (meta?.DaylightOpeningRegion != null)
                {
                    _drawingBehaviorsService.HighlightRegions(new[] { meta.DaylightOpeningRegion }, GlassCutHighlightType);
                }
                else
                {
                    _drawingBehaviorsService.ClearHighlights(GlassCutHighlightType);
                }
            }
            catch
            {
                // Best-effort: highlight is a UI nicety and must never break the drawing redraw flow.
            }
        }
    }
}
