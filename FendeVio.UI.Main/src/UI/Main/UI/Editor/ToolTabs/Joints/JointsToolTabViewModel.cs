/*
 * Drives the Joints tool tab. It counts assigned joints per type for the active elevation, lists
 * every joint as a row, and registers a JointsDrawingBehavior overlay built from the show toggles
 * and colors. Activate loads colors from roaming settings, refreshes the counts and then builds
 * the overlay. Deactivate removes the overlay and writes the colors back only if a color setter
 * changed one. Toggle changes rebuild the overlay, while color changes are pushed into the live
 * overlay in place. Elevation events refresh the counts and command state, but rebuild the overlay
 * only while the tool is active.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using Telerik.Windows.Controls.Docking;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Joints;

public class JointsToolTabViewModel : ActiveToolViewModel, INavigationAware, IRegionManagerAware, IToasterAware, IWindowManagerAware
{
    private readonly IAppService _appService;
    private readonly IEventAggregator _eventAggregator;

    private readonly IDrawingBehaviorsService _drawingBehaviorsService;

    private readonly IErrorLogger _errorLogger;
    private readonly IUserSettingsService _userSettings;
    /// <summary>
    /// The overlay currently registered with the drawing behaviors service, or null.
    /// UpdateDrawingBehavior removes it before adding a new one, so this class keeps at most one
    /// instance registered.
    /// </summary>
    private JointsDrawingBehavior _jointsDrawingBehavior;

    /// <summary>
    /// All show toggles start on except part numbers, so the first UpdateDrawingBehavior builds an
    /// overlay.
    /// </summary>
    private bool _showJointLocations = true;
    private bool _showBridgedJoints = true;
    private bool _showEdgeJoints = true;
    private bool _showReceptorJoints = true;
    private bool _showPartNumbers;
    private bool _canShowPartNumbers = true;
    private bool _showPartNumbersWarning;
    /// <summary>
    /// Each count keeps "0" until UpdateJointInformation finds an active elevation and metadata; it
    /// then holds assigned/total text such as "3/5".
    /// </summary>
    private string _bridgedJoints = "0";
    private string _memberToMemberJoints = "0";
    private string _edgeJoints = "0";
    private string _receptorJoints = "0";
    /// <summary>
    /// Set by any color setter that reports a change, and cleared by loading or by a completed
    /// save. SaveJointColorsIfChanged writes nothing while it is false.
    /// </summary>
    private bool _jointColorsChanged = false;

    // These colors are loaded via LoadJointColorsFromSettings() when the tool is
    // activated, and saved back when the tool is deactivated.
    private System.Drawing.Color _unassignedJointColor;
    private System.Drawing.Color _memberToMemberJointColor;
    private System.Drawing.Color _edgeJointColor;
    private System.Drawing.Color _receptorJointColor;
    private System.Drawing.Color _bridgeColor;

    public JointsToolTabViewModel(
        IAppService appService,
        IEventAggregator eventAggregator,
        IDrawingBehaviorsService drawingBehaviorsService,
        IErrorLogger errorLogger,
        ILocalUserSettingsService localUserSettingsService,
        IUserSettingsService userSettings, IEditorPermissionContext editorPermissionContext)
        : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext)
    {
        _appService = appService;
        _eventAggregator = eventAggregator;
        _drawingBehaviorsService = drawingBehaviorsService;
        _errorLogger = errorLogger;

        _userSettings = userSettings;

        JointDetails = new ObservableCollection<JointDetailItem>();

        // Subscribe to the events we need
        _eventAggregator.GetEvent<ActiveElevationChangedEvent>()
            .Subscribe(OnActiveElevationChanged);


        _eventAggregator
            .GetEvent<Core.Processing.ElevationsMetadataGeneratedEvent>()
            .Subscribe(OnElevationMetadataChanged);
    }

    public IRegionManager RegionManager { get; set; }

    public IWindowManager WindowManager { get; set; }

    public bool ShowJointLocations
    {
        get => _showJointLocations;
        set
        {
            // Every show toggle rebuilds the overlay even if the value is unchanged, then
            // re-highlights through the new overlay. If all four toggles end up off, no overlay
            // remains and the highlight is skipped.
            SetProperty(ref _showJointLocations, value);
            UpdateDrawingBehavior();
            _jointsDrawingBehavior?.HighlightSelectableEntities();
        }
    }

    public bool ShowBridgedJoints
    {
        get => _showBridgedJoints;
        set
        {
            SetProperty(ref _showBridgedJoints, value);
            UpdateDrawingBehavior();
            _jointsDrawingBehavior?.HighlightSelectableEntities();
        }
    }

    public bool ShowEdgeJoints
    {
        get => _showEdgeJoints;
        set
        {
            SetProperty(ref _showEdgeJoints, value);
            UpdateDrawingBehavior();
            _jointsDrawingBehavior?.HighlightSelectableEntities();
        }
    }

    public bool ShowReceptorJoints
    {
        get => _showReceptorJoints;
        set
        {
            SetProperty(ref _showReceptorJoints, value);
            UpdateDrawingBehavior();
            _jointsDrawingBehavior?.HighlightSelectableEntities();
        }
    }

    public bool ShowPartNumbers
    {
        get => _showPartNumbers;
        set
        {
            // Part numbers are not one of the four flags that decide whether an overlay exists, so
            // turning them on alone never creates one.
            SetProperty(ref _showPartNumbers, value);
            UpdateDrawingBehavior();
            //If we are turning off we need to re-highlight the joints so we remove any part numbers
            if (!value)
                _jointsDrawingBehavior?.HighlightSelectableEntities();
        }
    }

    /// <summary>
    /// Set by UpdateJointInformation: false when the metadata holds more than 200 joints.
    /// </summary>
    public bool CanShowPartNumbers
    {
        get => _canShowPartNumbers;
        set => SetProperty(ref _canShowPartNumbers, value);
    }

    /// <summary>
    /// UpdateJointInformation always sets this to the opposite of CanShowPartNumbers.
    /// </summary>
    public bool ShowPartNumbersWarning
    {
        get => _showPartNumbersWarning;
        set => SetProperty(ref _showPartNumbersWarning, value);
    }

    public string BridgedJoints
    {
        get => _bridgedJoints;
        set => SetProperty(ref _bridgedJoints, value);
    }

    public string MemberToMemberJoints
    {
        get => _memberToMemberJoints;
        set => SetProperty(ref _memberToMemberJoints, value);
    }

    public string EdgeJoints
    {
        get => _edgeJoints;
        set => SetProperty(ref _edgeJoints, value);
    }

    public string ReceptorJoints
    {
        get => _receptorJoints;
        set => SetProperty(ref _receptorJoints, value);
    }

    // Color properties with custom setters
    public System.Drawing.Color UnassignedJointColor
    {
        get => _unassignedJointColor;
        set
        {
            // Only a real change marks the colors dirty and repaints; assigning the same color
            // leaves _jointColorsChanged untouched. The other four color setters follow the same
            // rule.
            if (SetProperty(ref _unassignedJointColor, value))
            {
                _jointColorsChanged = true;
                UpdateDrawingBehaviorColors();
            }

        }
    }

    public System.Drawing.Color MemberToMemberJointColor
    {
        get => _memberToMemberJointColor;
        set
        {
            if (SetProperty(ref _memberToMemberJointColor, value))
            {
                _jointColorsChanged = true;
                UpdateDrawingBehaviorColors();
            }
        }
    }

    public System.Drawing.Color EdgeJointColor
    {
        get => _edgeJointColor;
        set
        {
            if (SetProperty(ref _edgeJointColor, value))
            {
                _jointColorsChanged = true;
                UpdateDrawingBehaviorColors();
            }
        }
    }

    public System.Drawing.Color ReceptorJointColor
    {
        get => _receptorJointColor;
        set
        {
            if (SetProperty(ref _receptorJointColor, value))
            {
                _jointColorsChanged = true;
                UpdateDrawingBehaviorColors();
            }
        }
    }

    public System.Drawing.Color BridgeColor
    {
        get => _bridgeColor;
        set
        {
            if (SetProperty(ref _bridgeColor, value))
            {
                _jointColorsChanged = true;
                UpdateDrawingBehaviorColors();
            }
        }
    }

    /// <summary>
    /// Created once in the constructor and refilled in place by UpdateJointInformation, so bindings
    /// keep the same collection instance.
    /// </summary>
    public ObservableCollection<JointDetailItem> JointDetails { get; }

    /// <summary>
    /// Dock placement and caption, the same values the container uses.
    /// </summary>
    public DockState Position { get; set; } = DockState.DockedBottom;

    public string Header { get; set; } = "Joints";
    public override void Activate()
    {
        base.Activate();

        // Pull the roaming joint colors for this user into the local fields before
        // anything that might use them, then load the rest of the joint info and show
        // the overlay.
        LoadJointColorsFromSettings();
        UpdateJointInformation();
        UpdateDrawingBehavior();

        // Can-execute depends on the job and the active elevation's frame, which may have changed
        // while the tool was inactive.
        EditJointConfigCommand.RaiseCanExecuteChanged();
    }

    public override async void Deactivate()
    {
        base.Deactivate();
        // The overlay is removed before saving. SaveJointColorsIfChanged contains no await, so it
        // runs to completion before this method returns.
        RemoveDrawingBehavior();

        // Push any changed colors back out to the roaming settings.
        await SaveJointColorsIfChanged();
    }

    /// <summary>
    /// Runs on every elevation change, including a change to no elevation. In that case
    /// UpdateJointInformation returns early, leaving the previous counts and rows in place.
    /// </summary>
    private void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
    {
        // Update joint information when the active elevation changes
        UpdateJointInformation();

        EditJointConfigCommand.RaiseCanExecuteChanged();

        // If this tool is active, refresh the drawing behavior
        if (IsActive)
        {
            UpdateDrawingBehavior();
        }
    }

    private void OnElevationMetadataChanged(Core.Processing.ElevationsMetadataGeneratedEventArgs evt)
    {
        // Batches that don't include the active elevation are ignored. For example, metadata
        // generated for A and B while C is active causes no refresh. Null entries are skipped.
        var activeElevation = _appService.ActiveElevation;
        if (activeElevation == null)
            return;

        var affected =
            evt.UpdatedMetadataList.Any(m => m != null && m.ElevationId == activeElevation.Id);

        if (!affected)
            return;

        UpdateJointInformation();

        EditJointConfigCommand.RaiseCanExecuteChanged();

        if (IsActive)
            UpdateDrawingBehavior();
    }

    private void UpdateJointInformation()
    {
        try
        {
            // ElevationMetadata comes from the base class. Without it, or without an active
            // elevation, nothing is changed.
            if (_appService.ActiveElevation == null || ElevationMetadata == null)
                return;

            // Get metadata for joints
            var metaJoints = ElevationMetadata.Joints.ToList();
            var metaBridges = ElevationMetadata.Bridges.ToList();

            var memberToMemberJoints = metaJoints.Where(j => j.JointType == JointType.MemberToMember).ToList();
            var edgeJoints = metaJoints.Where(j => j.JointType == JointType.Edge).ToList();
            var receptorJoints = metaJoints.Where(j => j.JointType == JointType.Receptor).ToList();

            // A bridge counts as assigned when at least one of its joints has an assembly. For
            // example, 4 bridges with one having any assigned joint give "1/4".
            var assignedBridgedJoints = metaBridges.Count(j => j.Joints.Any(a => a.JointAssembly != null));
            var assignedMemberToMemberJoints = memberToMemberJoints.Count(j => j.JointAssembly != null);
            var assignedEdgeJoints = edgeJoints.Count(j => j.JointAssembly != null);
            var assignedReceptorJoints = receptorJoints.Count(j => j.JointAssembly != null);

            BridgedJoints = $"{assignedBridgedJoints}/{metaBridges.Count}";
            // For example, 5 member-to-member joints of which 3 have a JointAssembly give "3/5".
            // The edge and receptor counts work the same way.
            MemberToMemberJoints = $"{assignedMemberToMemberJoints}/{memberToMemberJoints.Count}";
            EdgeJoints = $"{assignedEdgeJoints}/{edgeJoints.Count}";
            ReceptorJoints = $"{assignedReceptorJoints}/{receptorJoints.Count}";

            // Check if MetaJoint part numbers can be shown (only if <= 200 joints)
            if (metaJoints.Count > 200)
            {
                // The limit counts every joint regardless of type. With 200 joints part numbers
                // stay allowed; with 201 they are disabled, and an active ShowPartNumbers is
                // switched off through its setter, which rebuilds the overlay.
                CanShowPartNumbers = false;
                ShowPartNumbersWarning = true;
                //Turn off the part numbers if they are shown
                if (ShowPartNumbers)
                    ShowPartNumbers = false;
            }
            else
            {
                // Dropping back under the limit re-enables the option but does not turn part
                // numbers back on.
                CanShowPartNumbers = true;
                ShowPartNumbersWarning = false;
            }

            // Update joint details
            JointDetails.Clear();
            foreach (var joint in metaJoints)
            {
                // The id rounds the center to one decimal and the location to two. With a period
                // decimal separator, a center of (12.36, 6.7) gives "Joint at (12.4, 6.7)" and "X:
                // 12.36, Y: 6.70". Ids repeat for centers that round alike.
                JointDetails.Add(new JointDetailItem
                {
                    JointId = $"Joint at ({joint.CenterOfJoint.X:F1}, {joint.CenterOfJoint.Y:F1})",
                    AssemblyInfo = joint.IsBridged ? "Bridged Joint" : "Standard Joint",
                    Location = $"X: {joint.CenterOfJoint.X:F2}, Y: {joint.CenterOfJoint.Y:F2}"
                });
            }
        }
        catch (Exception e)
        {
            // Exceptions are only logged, so state can be left part way, for example rows cleared
            // but not refilled.
            _errorLogger.Log(e);
        }
    }

    /// <summary>
    /// Always discards the current overlay and builds a fresh one from the current toggles and
    /// colors. With all four show toggles off nothing is re-added, which is how the overlay is
    /// hidden.
    /// </summary>
    private void UpdateDrawingBehavior()
    {
        // Remove existing behavior
        RemoveDrawingBehavior();

        // Add new behavior if any display option is enabled
        if (ShowJointLocations || ShowBridgedJoints || ShowEdgeJoints || ShowReceptorJoints)
        {
            _jointsDrawingBehavior = new JointsDrawingBehavior(QuickToaster)
            {
                ShowJointLocations = ShowJointLocations,
                ShowBridgedJoints = ShowBridgedJoints,
                ShowEdgeJoints = ShowEdgeJoints,
                ShowReceptorJoints = ShowReceptorJoints,
                ShowPartNumbers = ShowPartNumbers,
                UnassignedJointColor = UnassignedJointColor,
                MemberToMemberJointColor = MemberToMemberJointColor,
                EdgeJointColor = EdgeJointColor,
                ReceptorJointColor = ReceptorJointColor,
                BridgeColor = BridgeColor
            };

            _drawingBehaviorsService.AddBehavior(_jointsDrawingBehavior);
            // A repaint is requested only when the overlay reports a drawing; a null ActiveDrawing
            // skips it.
            _jointsDrawingBehavior.ActiveDrawing?.Invalidate();
        }

    }

    /// <summary>
    /// Updates colors on the live overlay instead of rebuilding it. With no overlay present, the
    /// colors stay in the fields and the next rebuild picks them up.
    /// </summary>
    private void UpdateDrawingBehaviorColors()
    {
        if (_jointsDrawingBehavior != null)
        {
            _jointsDrawingBehavior.UnassignedJointColor = UnassignedJointColor;
            _jointsDrawingBehavior.MemberToMemberJointColor = MemberToMemberJointColor;
            _jointsDrawingBehavior.EdgeJointColor = EdgeJointColor;
            _jointsDrawingBehavior.ReceptorJointColor = ReceptorJointColor;
            _jointsDrawingBehavior.BridgeColor = BridgeColor;

            _jointsDrawingBehavior.HighlightSelectableEntities();
        }
    }

    /// <summary>
    /// Does nothing when no overlay is registered, so Deactivate and OnNavigatedFrom can both call
    /// it.
    /// </summary>
    private void RemoveDrawingBehavior()
    {
        if (_jointsDrawingBehavior != null)
        {
            _drawingBehaviorsService.RemoveBehavior(_jointsDrawingBehavior);
            _jointsDrawingBehavior = null;
        }
    }

    /// <summary>
    /// Returning true makes Prism reuse this instance for every navigation to the view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Navigating away removes the overlay but, unlike Deactivate, does not save colors.
        RemoveDrawingBehavior();
    }

    #region JointSettings

    /// <summary>
    /// Writes the backing fields directly and raises PropertyChanged by hand. Loading therefore
    /// neither marks the colors changed nor touches the overlay, and Activate builds the overlay
    /// afterwards with these values. If the settings are missing, the previous colors and dirty
    /// flag are kept.
    /// </summary>
    private void LoadJointColorsFromSettings()
    {
        try
        {
            var jointSettings = _userSettings?.RoamingUserSettings?.EditorSettings;
            if (jointSettings == null)
                return;
            _jointColorsChanged = false;

            _unassignedJointColor = jointSettings.JointUnassignedColor;
            RaisePropertyChanged(nameof(UnassignedJointColor));

            _memberToMemberJointColor = jointSettings.JointMemberToMemberColor;
            RaisePropertyChanged(nameof(MemberToMemberJointColor));

            _edgeJointColor = jointSettings.JointEdgeColor;
            RaisePropertyChanged(nameof(EdgeJointColor));

            _receptorJointColor = jointSettings.JointReceptorColor;
            RaisePropertyChanged(nameof(ReceptorJointColor));

            _bridgeColor = jointSettings.JointBridgeColor;
            RaisePropertyChanged(nameof(BridgeColor));

            _jointColorsChanged = false;
        }
        catch (Exception e)
        {
            _errorLogger.Log(e);
        }
    }

    private async Task SaveJointColorsIfChanged()
    {
        try
        {
            if (!_jointColorsChanged)
                return;
            var roamingSettings = _userSettings.RoamingUserSettings;
            if (roamingSettings?.EditorSettings == null)
                return;

            // All five colors are copied even if only one changed.
            roamingSettings.EditorSettings.JointUnassignedColor = UnassignedJointColor;
            roamingSettings.EditorSettings.JointMemberToMemberColor = MemberToMemberJointColor;
            roamingSettings.EditorSettings.JointEdgeColor = EdgeJointColor;
            roamingSettings.EditorSettings.JointReceptorColor = ReceptorJointColor;
            roamingSettings.EditorSettings.JointBridgeColor = BridgeColor;

            _userSettings.UpdateRoamingUserSettings(roamingSettings);
            // The flag is cleared only after UpdateRoamingUserSettings returns, so a failure
            // leaves it set for the next deactivation.
            _jointColorsChanged = false;
        }
        catch (Exception e)
        {
            _errorLogger.Log(e);
        }
    }

    #endregion

    #region EditJointConfig

    public DelegateCommand EditJointConfigCommand
    {
        // Created lazily on first read, so every read returns the same instance and
        // RaiseCanExecuteChanged acts on the one the view binds.
        get => _editJointConfigCommand ?? (_editJointConfigCommand = new DelegateCommand(EditJointConfig, CanEditJointConfig));
    }
    private bool CanEditJointConfig()
    {
        // Enabled only with a job and an active elevation whose model has a FrameId.
        // EditJointConfig repeats these checks and warns instead of failing.
        if (_appService.Job == null)
            return false;
        return _appService.ActiveElevation?.Model?.FrameId != null;
    }

    private void EditJointConfig()
    {
        try
        {
            var currentJob = _appService.Job;
            var activeElevation = _appService.ActiveElevation;
            if (currentJob == null || activeElevation == null || activeElevation.Model?.FrameId == null)
            {
                QuickToaster?.ShowWarning(
                    "This elevation has no framing system assigned yet. Assign one before editing the joint configuration.");
                return;
            }

            // A missing WindowManager is turned into an exception, so the catch below logs it and
            // shows an error toast.
            if (WindowManager == null)
                throw new NullReferenceException("WindowManager is null. Cannot complete EditJointConfig()");

            // Requests the active elevation's frame in edit mode at job scope with no copy source,
            // and passes tabIndex 2 to the editor.
            var request = new EditFramingSystemNavigationRequest(
                vendorId: currentJob.VendorId,
                mode: ModificationMode.Edit,
                targetScope: ObjectScope.Job,
                frameId: activeElevation.Model.FrameId,
                copySource: VendorObjectCopySource.None,
                null,
                QuickToaster,
                tabIndex: 2
            );

            // The dialog view receives the request under the key "request".
            var navParameters = new NavigationParameters
            {
                { "request", request }
            };

            WindowManager.ShowDialog("EditFramingSystemView", navParameters);
        }
        catch (Exception ex)
        {
            _errorLogger.Log(ex);
            QuickToaster?.ShowError("Error opening framing system editor: " + ex.Message);
        }
    }
    private DelegateCommand _editJointConfigCommand;


    #endregion

    /// <summary>
    /// Left empty: this tab neither disables nor re-enables any controls around async actions.
    /// </summary>
    public override void DisableControlsOnAsyncActionExecute()
    {

    }

    public override void EnableControlsAfterAsyncActionExecute()
    {

    }
}
