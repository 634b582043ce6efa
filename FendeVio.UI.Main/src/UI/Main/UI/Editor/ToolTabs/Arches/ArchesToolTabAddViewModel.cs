/*
 * Drives the tool tab that adds or edits the single arch on the active elevation by keeping bound
 * geometry properties in step with one drawing behavior, either radius mode or height mode.
 * OnNavigatedTo reads an optional edit request, then InitializeBehaviors builds the behavior for
 * the current mode, loads the request's values or defaults, subscribes to its ArcSetEvent and
 * registers it with the drawing behaviors service. Property setters push user edits into the
 * behavior. ArcSetEvent pushes drawn geometry back, with BehaviorUpdateEvent raised so the setters
 * do not write it back again. Save checks its inputs, may prompt about caulk joints, updates or
 * adds an ArchCommand, reprocesses the elevation, patches the job and navigates the region to
 * ArchesToolTabView.
 */
using System;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using ToastNotifications.Messages;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Modules.Main.Services;
using CalvaVex.MVVM.Controls;
using DelegateCommand = Prism.Commands.DelegateCommand;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
    /// <summary>
    /// RegionManager is assigned from outside through IRegionManagerAware and must be set before
    /// Cancel, Save or OnActiveElevationChanged run, because each of them navigates with it.
    /// </summary>
    public class ArchesToolTabAddViewModel : ActiveToolViewModel, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IDrawingBehaviorsService _drawingBehaviorService;
        private readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly IMessageDialog _messageDialog;

        private bool _isPerfectRadius;
        private bool _headRunsContinuous;
        private bool _isInRadiusMode;
        private bool _isCornerArchEligible;
        /// <summary>
        /// Set to true only while ArchDrawingBehavior_RadiusOriginPointSetEvent copies behavior
        /// geometry into the properties. Every geometry setter checks it, so values that came from
        /// a behavior are not pushed back into that behavior.
        /// </summary>
        public bool BehaviorUpdateEvent;
        private double _radius;
        private double _yHeight;
        private double _startPointX;
        private double _startPointY;
        private double _endPointX;
        private double _endPointY;
        private Point3D _midPoint;
        private ArchType _archType;
        private bool _isEditMode;
        private bool _isLinked;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _addArchCommand;

        public ArchesToolTabAddViewModel(
            ILocalUserSettingsService localUserSettingsService,
            IEventAggregator eventAggregator,
            IErrorLogger errorLogger,
            IDrawingBehaviorsService drawingBehaviorsService,
            IAppService appService,
            IApiClient apiClient,
            IMessageDialog messageDialog,
            IEditorPermissionContext editorPermissionContext,
            IErrorContext errorContext) : base(localUserSettingsService, eventAggregator, appService, editorPermissionContext, errorContext)
        {
            _appService = appService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _drawingBehaviorService = drawingBehaviorsService;
            _messageDialog = messageDialog;

            Position = DockState.DockedBottom;
            IsEditMode = false;
        }

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }
        public DockState Position { get; set; }

        public ArchHeightModeDrawingBehavior ArchHeightModeDrawingBehavior { get; set; }
        public ArchRadiusModeDrawingBehavior ArchRadiusModeDrawingBehavior { get; set; }

        public bool IsPerfectRadius
        {
            get => _isPerfectRadius;
            set => SetProperty(ref _isPerfectRadius, value);
        }

        public bool HeadRunsContinuous
        {
            get => _headRunsContinuous;
            set => SetProperty(ref _headRunsContinuous, value);
        }

        public bool IsInRadiusMode
        {
            get => _isInRadiusMode;
            set
            {
                // SetProperty returns true only when the value really changes, so assigning the
                // same mode again leaves the behaviors alone. InitializeBehaviors throws if Job or
                // ElevationMetadata is null at that moment, so toggling the mode can throw from
                // this setter.
                if (SetProperty(ref _isInRadiusMode, value))
                    InitializeBehaviors(); // Reinitialize behaviors on mode change
            }
        }

        public bool IsCornerArchEligible
        {
            get => _isCornerArchEligible;
            set => SetProperty(ref _isCornerArchEligible, value);
        }

        public double Radius
        {
            get => _radius;
            set
            {
                SetProperty(ref _radius, value);
                if (ArchRadiusModeDrawingBehavior != null)
                {
                    // The radius is pushed only for user edits, and only when it differs from the
                    // behavior's radius by more than the approximate-equality tolerance. This
                    // avoids redundant updates when the value already matches.
                    if (!BehaviorUpdateEvent)
                        if (!_radius.AreApproximatelySame(ArchRadiusModeDrawingBehavior.Radius))
                            ArchRadiusModeDrawingBehavior.UpdateRadius(_radius);
                }
                // Half the rough-opening width is treated as the perfect radius, with 0 when
                // metadata is missing. Both sides are rounded with Math.Round's default to-even
                // rule. For example, width 48.3 gives 24.15, which rounds to 24, and a radius of
                // 23.6 also rounds to 24, so IsPerfectRadius becomes true.
                IsPerfectRadius = Math.Round(Radius).AreApproximatelySame(Math.Round((ElevationMetadata?.ActualRoughOpeningWidth ?? 0) / 2));
            }
        }

        public double YHeight
        {
            get => _yHeight;
            set
            {
                SetProperty(ref _yHeight, value);
                if (ArchHeightModeDrawingBehavior != null)
                {
                    if (!BehaviorUpdateEvent)
                    {
                        // Height mode keeps both arch ends on YHeight, so the behavior is updated
                        // when either end point's Y is off the new height.
                        if (!ArchHeightModeDrawingBehavior.StartPoint.Y.AreApproximatelySame(_yHeight)
                            || !ArchHeightModeDrawingBehavior.EndPoint.Y.AreApproximatelySame(_yHeight))
                        {
                            ArchHeightModeDrawingBehavior.UpdateYHeight(_yHeight);
                        }
                    }
                }

            }
        }

        public double StartPointX
        {
            get => _startPointX;
            set
            {
                SetProperty(ref _startPointX, value);
                // Only the radius-mode behavior takes X and Y edits. In height mode these point
                // setters just store the value.
                if (ArchRadiusModeDrawingBehavior != null)
                {
                    if (!BehaviorUpdateEvent)
                        if (!ArchRadiusModeDrawingBehavior.StartPoint.X.AreApproximatelySame(_startPointX))
                            ArchRadiusModeDrawingBehavior.StartPoint = new Point3D(_startPointX, StartPointY);
                }

            }
        }

        public double StartPointY
        {
            get => _startPointY;
            set
            {
                SetProperty(ref _startPointY, value);

                if (ArchRadiusModeDrawingBehavior != null)
                {
                    // The exact inequality gates the whole block, while the approximate check
                    // below only decides whether the behavior's start point moves. A difference
                    // within tolerance can still trigger linking or a redraw.
                    if (!BehaviorUpdateEvent && ArchRadiusModeDrawingBehavior.StartPoint.Y != _startPointY)
                    {
                        if (!ArchRadiusModeDrawingBehavior.StartPoint.Y.AreApproximatelySame(_startPointY))
                            ArchRadiusModeDrawingBehavior.StartPoint = new Point3D(StartPointX, _startPointY);
                        // With linking on, the new Y is mirrored into EndPointY. That setter moves
                        // the behavior's end point and, since the two Ys now match, takes its else
                        // branch and invalidates the drawing, which ends the back-and-forth.
                        if (IsLinked && !StartPointY.AreApproximatelySame(EndPointY))
                        {
                            EndPointY = _startPointY;
                        }
                        else
                            ArchRadiusModeDrawingBehavior.ActiveDrawing?.Invalidate();
                    }
                }


            }
        }

        public double EndPointX
        {
            get => _endPointX;
            set
            {
                SetProperty(ref _endPointX, value);
                if (ArchRadiusModeDrawingBehavior != null)
                {
                    if (!BehaviorUpdateEvent)
                        if (!ArchRadiusModeDrawingBehavior.EndPoint.X.AreApproximatelySame(_endPointX))
                            ArchRadiusModeDrawingBehavior.EndPoint = new Point3D(_endPointX, EndPointY);
                }

            }
        }

        public double EndPointY
        {
            get => _endPointY;
            set
            {
                SetProperty(ref _endPointY, value);

                if (ArchRadiusModeDrawingBehavior != null)
                {
                    if (!BehaviorUpdateEvent)
                    {
                        if (!ArchRadiusModeDrawingBehavior.EndPoint.Y.AreApproximatelySame(_endPointY))
                            ArchRadiusModeDrawingBehavior.EndPoint = new Point3D(EndPointX, _endPointY);
                        // Mirror of the StartPointY linking: a linked end Y is copied to
                        // StartPointY. That setter then finds both Ys equal and only redraws.
                        if (IsLinked && !StartPointY.AreApproximatelySame(EndPointY))
                        {
                            StartPointY = _endPointY;
                        }
                        else
                            ArchRadiusModeDrawingBehavior.ActiveDrawing?.Invalidate();
                    }
                }


            }
        }

        public Point3D MidPoint
        {
            get => _midPoint;
            set => SetProperty(ref _midPoint, value);
        }

        public ArchType ArchType
        {
            get => _archType;
            set
            {
                // The radius behavior is given the new type and the current Radius is re-applied.
                // The height behavior is re-applied when either end is off YHeight, or when a
                // non-straight type has both ends at the same Y.
                SetProperty(ref _archType, value);
                if (ArchRadiusModeDrawingBehavior != null)
                {
                    ArchRadiusModeDrawingBehavior.ArchType = _archType;
                    ArchRadiusModeDrawingBehavior.UpdateRadius(Radius);
                }

                if (ArchHeightModeDrawingBehavior != null)
                {
                    ArchHeightModeDrawingBehavior.ArchType = _archType;

                    if (!ArchHeightModeDrawingBehavior.StartPoint.Y.AreApproximatelySame(_yHeight)
                        || !ArchHeightModeDrawingBehavior.EndPoint.Y.AreApproximatelySame(_yHeight)
                        || (_archType != ArchType.Straight &&
                            ArchHeightModeDrawingBehavior.StartPoint.Y.AreApproximatelySame(ArchHeightModeDrawingBehavior.EndPoint.Y)))
                        ArchHeightModeDrawingBehavior.UpdateYHeight(_yHeight);
                }
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set => SetProperty(ref _isEditMode, value);
        }

        public bool IsLinked
        {
            get => _isLinked;
            set
            {
                // Turning linking on snaps EndPointY to StartPointY. Outside a behavior update,
                // this also moves the radius behavior's end point. Turning linking off leaves both
                // values as they are.
                SetProperty(ref _isLinked, value);
                if (_isLinked && StartPointY != EndPointY)
                {
                    EndPointY = StartPointY;
                }
            }
        }

        #region Methods

        /// <summary>
        /// Handles ArcSetEvent from whichever behavior is active. It ignores null arguments and
        /// missing metadata. YHeight takes the lower end: for a start Y of 30 and an end Y of 28,
        /// YHeight is 28 and IsLinked becomes false. Only Y values, radius and midpoint are copied
        /// here.
        /// </summary>
        private void ArchDrawingBehavior_RadiusOriginPointSetEvent(object sender, ArcSetEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (ElevationMetadata == null)
                return;

            // With the guard raised, none of the setters below push values back into the behavior
            // or run their linking logic.
            BehaviorUpdateEvent = true;


            Radius = e.Radius;
            StartPointY = e.StartPoint.Y;
            YHeight = Math.Min(e.StartPoint.Y, e.EndPoint.Y);
            EndPointY = e.EndPoint.Y;
            MidPoint = e.MidPoint;
            if (StartPointY.AreApproximatelySame(EndPointY))
                IsLinked = true;
            else
                IsLinked = false;

            BehaviorUpdateEvent = false;
        }
        /// <summary>
        /// Builds an Eyeshot arc on the XY plane through the end point, the midpoint and the start
        /// point, and copies its radius into Radius. For example, end (0,0), mid (1,1) and start
        /// (2,0) lie on a circle centred at (1,0), which gives a radius of 1. The Radius setter
        /// then forwards the value to the radius behavior.
        /// </summary>
        public void UpdateRadius()
        {
            var c = new devDept.Eyeshot.Entities.Arc(
                        Plane.XY,
                        new Point3D(EndPointX, EndPointY),
                        new Point3D(MidPoint),
                        new Point3D(StartPointX, StartPointY),
                        false
                    );
            Radius = c.Radius;
        }

        /// <summary>
        /// Throws when no job is loaded. It clears IsLinked, which never changes any Y value when
        /// set to false.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (_appService.Job == null)
                throw new InvalidOperationException("Job is null while activating Arch Tool Tab");

            IsLinked = false;
        }

        public override void Deactivate()
        {
            // The height behavior is unsubscribed and removed first. RemoveAll then clears every
            // behavior still registered with the service.
            CleanupArchHeightModeBehavior();
            _drawingBehaviorService.RemoveAll();
            base.Deactivate();
        }

        /// <summary>
        /// Marks the behavior Closing, detaches the event handler and unregisters it. The property
        /// is then nulled so the setters stop forwarding values to it.
        /// </summary>
        private void CleanupArchRadiusModeBehavior()
        {
            if (ArchRadiusModeDrawingBehavior != null)
            {
                ArchRadiusModeDrawingBehavior.Closing = true;
                ArchRadiusModeDrawingBehavior.ArcSetEvent -= ArchDrawingBehavior_RadiusOriginPointSetEvent;
                _drawingBehaviorService.RemoveBehavior(ArchRadiusModeDrawingBehavior);
                ArchRadiusModeDrawingBehavior = null;
            }
        }

        private void CleanupArchHeightModeBehavior()
        {
            if (ArchHeightModeDrawingBehavior != null)
            {
                ArchHeightModeDrawingBehavior.Closing = true;
                ArchHeightModeDrawingBehavior.ArcSetEvent -= ArchDrawingBehavior_RadiusOriginPointSetEvent;
                _drawingBehaviorService.RemoveBehavior(ArchHeightModeDrawingBehavior);
                ArchHeightModeDrawingBehavior = null;
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (ElevationMetadata == null)
                throw new InvalidOperationException("Elevation metadata is null in Arch Tool Tab");

            // An arch fits a corner only when the opening is not wider than it is tall. For
            // example, 36 wide by 48 tall is eligible and 60 by 48 is not. Near-equal sizes count
            // as equal.
            IsCornerArchEligible = ElevationMetadata.ActualRoughOpeningWidth <= ElevationMetadata.ActualRoughOpeningHeight ||
               ElevationMetadata.ActualRoughOpeningWidth.AreApproximatelySame(ElevationMetadata.ActualRoughOpeningHeight);
            // A missing or differently typed "request" parameter leaves EditRequest null, which
            // selects add mode in InitializeBehaviors.
            EditRequest = navigationContext.Parameters["request"] as EditArchCommandRequest;
            if (EditRequest != null)
            {
                HeadRunsContinuous = EditRequest.ArchCommand.HeadRunsContinuous;
            }
            InitializeBehaviors();
        }

        /// <summary>
        /// Drops the behaviors of both modes, builds a new one for the current mode, loads edit
        /// or default values, then subscribes and registers it. Throws if the job or metadata is
        /// missing.
        /// </summary>
        private void InitializeBehaviors()
        {
            if (_appService.Job == null)
                throw new InvalidOperationException("Job is null");
            if (ElevationMetadata == null)
                throw new InvalidOperationException("ElevationMetadata is null");

            if (IsInRadiusMode)
            {
                // Both behaviors are dropped before a new one is built, so only one behavior is
                // ever subscribed and registered.
                CleanupArchHeightModeBehavior();
                CleanupArchRadiusModeBehavior();

                // The behavior is created before the values below are loaded, so each setter also
                // forwards its value into it, because BehaviorUpdateEvent is false here.
                ArchRadiusModeDrawingBehavior = new ArchRadiusModeDrawingBehavior(QuickToaster, _appService.Job.Vendor.IsMetric);
                if (EditRequest != null)
                {
                    IsEditMode = true;
                    if (EditRequest.ArchCommand != null && IsEditMode)
                    {

                        var archCommand = EditRequest.ArchCommand;
                        ArchType = archCommand.ArchType;

                        StartPointX = archCommand.StartPoint.Item1;
                        StartPointY = archCommand.StartPoint.Item2;

                        EndPointX = archCommand.EndPoint.Item1;
                        EndPointY = archCommand.EndPoint.Item2;
                        if (StartPointY.AreApproximatelySame(EndPointY))
                            IsLinked = true;
                        MidPoint = new Point3D(archCommand.MidPoint.Item1, archCommand.MidPoint.Item2);
                        Radius = archCommand.Radius;

                        ArchRadiusModeDrawingBehavior.StartPoint = new Point3D(StartPointX, StartPointY);
                        ArchRadiusModeDrawingBehavior.EndPoint = new Point3D(EndPointX, EndPointY);

                        ArchRadiusModeDrawingBehavior.IsEditMode = true;
                        ArchRadiusModeDrawingBehavior.ArchType = archCommand.ArchType;
                    }
                    else
                    {
                        // Reached only when the request carries no ArchCommand, because IsEditMode
                        // was set to true just above.
                        throw new InvalidOperationException("EditArchCommandRequest should be null when IsEditMode is false");
                    }
                }
                else
                {
                    IsEditMode = false;
                    // Linking is turned on before the Ys are set, so the StartPointY setter also
                    // copies its value into EndPointY. For an opening 48 wide and 60 tall this
                    // gives start (0,30), end (48,30), radius 30 and midpoint (30,60).
                    IsLinked = true;
                    StartPointX = 0;
                    StartPointY = ElevationMetadata.ActualRoughOpeningHeight / 2;
                    EndPointX = ElevationMetadata.ActualRoughOpeningWidth;
                    EndPointY = StartPointY;
                    Radius = ElevationMetadata.ActualRoughOpeningHeight / 2;
                    MidPoint = new Point3D(Radius, ElevationMetadata.ActualRoughOpeningHeight);
                    ArchRadiusModeDrawingBehavior.ArchType = ArchType;
                }

                ArchRadiusModeDrawingBehavior.ArcSetEvent += ArchDrawingBehavior_RadiusOriginPointSetEvent;
                _drawingBehaviorService.AddBehavior(ArchRadiusModeDrawingBehavior);
            }
            else
            {
                CleanupArchRadiusModeBehavior();
                if (ArchHeightModeDrawingBehavior != null)
                {
                    CleanupArchHeightModeBehavior();
                }
                // Unlike the radius behavior, the height behavior is also given the elevation
                // metadata.
                ArchHeightModeDrawingBehavior = new ArchHeightModeDrawingBehavior(QuickToaster, _appService.Job.Vendor.IsMetric, ElevationMetadata);
                if (EditRequest != null)
                {
                    IsEditMode = true;
                    if (EditRequest.ArchCommand != null && IsEditMode)
                    {

                        var archCommand = EditRequest.ArchCommand;
                        ArchType = archCommand.ArchType;
                        // The arch height is the lower of the stored start and end Y values.
                        YHeight = Math.Min(archCommand.StartPoint.Item2, archCommand.EndPoint.Item2);

                        StartPointX = archCommand.StartPoint.Item1;
                        StartPointY = archCommand.StartPoint.Item2;

                        EndPointX = archCommand.EndPoint.Item1;
                        EndPointY = archCommand.EndPoint.Item2;
                        if (StartPointY.AreApproximatelySame(EndPointY))
                            IsLinked = true;

                        MidPoint = new Point3D(archCommand.MidPoint.Item1, archCommand.MidPoint.Item2);
                        Radius = archCommand.Radius;


                        ArchHeightModeDrawingBehavior.StartPoint = new Point3D(StartPointX, StartPointY);
                        ArchHeightModeDrawingBehavior.EndPoint = new Point3D(EndPointX, EndPointY);

                        ArchHeightModeDrawingBehavior.IsEditMode = true;
                        ArchHeightModeDrawingBehavior.ArchType = archCommand.ArchType;
                        // An existing arch starts with the behavior's stage set to Complete.
                        ArchHeightModeDrawingBehavior.Stage = ArchHeightModeDrawingBehavior.CurrentStage.Complete;
                    }
                    else
                    {
                        throw new InvalidOperationException("EditArchCommandRequest should be null when IsEditMode is false");
                    }
                }
                else
                {
                    IsEditMode = false;
                    IsLinked = true;
                    // The default height is read from the start point of the behavior that was
                    // just built, not from the metadata directly.
                    YHeight = ArchHeightModeDrawingBehavior.StartPoint.Y;
                    EndPointX = ElevationMetadata.ActualRoughOpeningWidth;
                    StartPointX = 0;
                    ArchHeightModeDrawingBehavior.ArchType = ArchType;
                }

                ArchHeightModeDrawingBehavior.ArcSetEvent += ArchDrawingBehavior_RadiusOriginPointSetEvent;
                _drawingBehaviorService.AddBehavior(ArchHeightModeDrawingBehavior);

                // In edit mode the height is applied again after the behavior is subscribed and
                // registered.
                if (EditRequest?.ArchCommand != null && IsEditMode)
                {
                    ArchHeightModeDrawingBehavior.UpdateYHeight(_yHeight);
                }
            }

            // In radius mode the height behavior was cleaned up and is null, so this only redraws
            // in height mode.
            ArchHeightModeDrawingBehavior?.ActiveDrawing?.Invalidate();
        }

        /// <summary>
        /// Empty: no controls are disabled or re-enabled around async actions on this tab.
        /// </summary>
        public override void DisableControlsOnAsyncActionExecute()
        {
        }

        public override void EnableControlsAfterAsyncActionExecute()
        {
        }

        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        void Cancel()
        {
            // Leaves the tab without saving anything. Any geometry already pushed into a behavior
            // is not written to the elevation.
            RegionManager.RequestNavigate("ArchesToolTabRegion", "ArchesToolTabView");
        }
        public DelegateCommand AddArchCommand =>
            _addArchCommand ?? (_addArchCommand = new DelegateCommand(Save));
        public EditArchCommandRequest EditRequest { get; private set; }
        /// <summary>
        /// Because this is async void, every failure, including the validation throws and the
        /// awaited calls, is caught below and shown as a toast instead of propagating.
        /// </summary>
        async void Save()
        {
            try
            {
                if (ActiveElevation == null)
                    throw new InvalidOperationException("Active elevation is null in Arch Tool Tab");
                if (ElevationMetadata == null)
                    throw new InvalidOperationException("Elevation metadata is null in Arch Tool Tab");
                if (MidPoint == null)
                    throw new InvalidOperationException("Midpoint is null in Arch Tool Tab");

                // Uses the same rounded half-width test as IsPerfectRadius, but here missing
                // metadata has already thrown.
                bool radiusIsPerfect = Math.Round(Radius).AreApproximatelySame(Math.Round(ElevationMetadata.ActualRoughOpeningWidth / 2));
                // The caulk values count as the same only when Top equals both Left and Right. For
                // example, top 0.5, left 0.5 and right 0.25 are not the same, so a perfect radius
                // would trigger the prompt.
                bool caulkValuesAreSame = !(ElevationMetadata.CaulkJoints.Top != ElevationMetadata.CaulkJoints.Left ||
                                            ElevationMetadata.CaulkJoints.Top != ElevationMetadata.CaulkJoints.Right);
                // Either of the two head-runs-continuous arch types forces the flag on, whatever
                // the checkbox says.
                bool isHeadRunsContinuous = ArchType == ArchType.TrackHeadRunsContinuous ||
                    ArchType == ArchType.StudHeadRunsContinuous || HeadRunsContinuous;
                if (radiusIsPerfect && !caulkValuesAreSame)
                {
                    if (!PerfectRadiusDifferentCaulkValuesPrompt())
                        return;
                }

                if (IsEditMode)
                {
                    // Edit mode updates the first ArchCommand on the elevation in place. If there
                    // is none, nothing is changed, but the elevation is still reprocessed and the
                    // job patched.
                    var archCommand = ActiveElevation.ElevationCommands.OfType<ArchCommand>().FirstOrDefault();
                    if (archCommand != null)
                    {
                        archCommand.StartPoint = new Tuple<double, double>(StartPointX, StartPointY);
                        archCommand.EndPoint = new Tuple<double, double>(EndPointX, EndPointY);
                        archCommand.MidPoint = new Tuple<double, double>(MidPoint.X, MidPoint.Y);
                        archCommand.Radius = Radius;
                        archCommand.HeadRunsContinuous = isHeadRunsContinuous;
                    }
                }
                else
                {
                    // Only one arch is allowed per elevation, so add mode stops with a warning
                    // when one already exists.
                    if (ActiveElevation.ElevationCommands.OfType<ArchCommand>().Any())
                    {
                        QuickToaster.ShowWarning("An arch command already exists for this elevation. Please delete it before trying to add an arch.");
                        return;
                    }

                    var startPoint = new Tuple<double, double>(StartPointX, StartPointY);
                    var endPoint = new Tuple<double, double>(EndPointX, EndPointY);
                    var midPoint = new Tuple<double, double>(MidPoint.X, MidPoint.Y);

                    var archCommand = new ArchCommand(Radius, startPoint, endPoint, midPoint, ArchType, isHeadRunsContinuous)
                    { 
                        Radius = Radius
                    };
                    
                    ActiveElevation.ElevationCommands.Add(archCommand);
                }

                // The model is rebuilt and marked dirty before the elevation is reprocessed and
                // the job is patched. Navigation away happens only after both awaited calls
                // succeed. Otherwise the error toast is shown and the tab stays open.
                ActiveElevation.UpdateModel();
                ActiveElevation.Model.IsDirty = true;
                await _appService.ProcessActiveElevation();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                RegionManager.RequestNavigate("ArchesToolTabRegion", "ArchesToolTabView");
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError(
                    "Something went wrong trying to save the arch. Please re enter the start end and try again:\r\n" +
                    $"Error:{ex.Message}");
            }

        }

        public override void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            // Switching elevations returns to the default arches view, and any input not yet saved
            // here is dropped.
            RegionManager.RequestNavigate("ArchesToolTabRegion", "ArchesToolTabView");
        }

        /// <summary>
        /// Shows the splice dialog and applies its choice to the active elevation. It returns false
        /// only when the dialog gives no result, which makes Save stop.
        /// </summary>
        private bool PerfectRadiusDifferentCaulkValuesPrompt()
        {
            if (ElevationMetadata == null)
                throw new InvalidOperationException("Elevation metadata is null in Arch Tool Tab");
            if (ActiveElevation == null)
                throw new InvalidOperationException("Active elevation is null in Arch Tool Tab");
            var warningDialog =
                ThemedDialogWindow.Create("Automatic Splice Setting", 820, 500);

            // Uses the largest of the three joints. For example, top 0.25, left 0.5 and right
            // 0.375 give 0.5.
            var maxCaulk = Math.Max(ElevationMetadata.CaulkJoints.Top,
                Math.Max(ElevationMetadata.CaulkJoints.Left, ElevationMetadata.CaulkJoints.Right));
            var dialog = new PerfectRadiusDifferentCaulkValuesDialog(warningDialog, maxCaulk);
            ThemedDialogWindow.SetDialogContent(warningDialog, dialog);

            var dialogResult = warningDialog.ShowDialog().Equals(true);
            var result = dialog.Result;

            if (result == null)
                return false;

            // Either choice makes all three joints equal: all set to the maximum, or all set to
            // zero.
            if (result.UseMaxCaulk)
            {
                ActiveElevation.CaulkJointLeft = maxCaulk;
                ActiveElevation.CaulkJointRight = maxCaulk;
                ActiveElevation.CaulkJointTop = maxCaulk;
            }
            else
            {
                ActiveElevation.CaulkJointLeft = 0;
                ActiveElevation.CaulkJointRight = 0;
                ActiveElevation.CaulkJointTop = 0;
            }

            return true;
        }
        #endregion

    }

    /// <summary>
    /// Holds the dialog's answer: true means use the largest caulk value on all three sides, false
    /// means zero them.
    /// </summary>
    public class PerfectRadiusDifferentCaulkValuesDialogReturn
    {
        public PerfectRadiusDifferentCaulkValuesDialogReturn(bool useMaxCaulk)
        {
            UseMaxCaulk = useMaxCaulk;
        }

        public bool UseMaxCaulk { get; set; }
    }
    /// <summary>
    /// Passed to OnNavigatedTo under the "request" navigation key. Its ArchCommand is the arch
    /// whose values are loaded for editing.
    /// </summary>
    public class EditArchCommandRequest
    {
        public EditArchCommandRequest(bool isEditMode, ArchCommand archCommand)
        {
            ArchCommand = archCommand;
        }
        public ArchCommand ArchCommand { get; set; }
    }
}
