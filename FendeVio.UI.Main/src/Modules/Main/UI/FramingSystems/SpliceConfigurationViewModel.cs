/*
 * Drives a dialog for editing splice gaps and offsets, and draws a live CAD preview of the three
 * parts involved: face cover, pressure plate and back member. Navigation fills the editable
 * properties from the incoming request while redrawing is suspended. Then it draws once and loads
 * the vendor. After that, each gap, offset or direction setter redraws through DrawGapsAndOffsets,
 * which picks a drawing routine by ConfigType. Each routine rebuilds Entities from scratch.
 * Offsets are edited as a magnitude plus an up/right or down/left direction, and Save turns them
 * back into signed values. The face cover offset is stored cumulatively on top of the pressure
 * plate offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CalvaVex.MVVM;
using Prism.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.Services;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Navigation target that reports its result back through WindowManager.GoBack.
    /// </summary>
    public class SpliceConfigurationViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        #region Constructor and Dependency Injection

        public readonly IEventAggregator EventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// Seeds IsFraction from the stored drawing settings, so fractional display means the
        /// settings are not metric. It then keeps IsFraction in step with
        /// FractionDecimalChangedEvent for the life of the instance.
        /// </summary>
        public SpliceConfigurationViewModel(IEventAggregator eventAggregator, IUserSettingsService userSettingsService, IApiClient apiClient, IErrorLogger errorLogger)
        {
            EventAggregator = eventAggregator;
            _userSettingsService = userSettingsService;
            _apiClient = apiClient;
            _errorLogger = errorLogger;

            IsFraction = !_userSettingsService.RoamingUserSettings.GetDrawingSettings().IsMetric;

            EventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe(IsFractionHandler);

            Title = "Splices Configuration";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Chooses the drawing routine in DrawGapsAndOffsets and the labels of OffsetDirections. It
        /// is set during navigation before any drawing runs.
        /// </summary>
        public SpliceConfigType ConfigType { get; set; }

        private IEnumerable<DropdownItem> _dropdownItems;
        /// <summary>
        /// Two dropdown entries that both map to the OffsetDirection values; only their labels
        /// change with ConfigType.
        /// </summary>
        public IEnumerable<DropdownItem> OffsetDirections
        {
            get => _dropdownItems;
            set => SetProperty(ref _dropdownItems, value);
        }

        private Vendor _vendor;
        public Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }

        private bool _isFraction;
        public bool IsFraction
        {
            get => _isFraction;
            set => SetProperty(ref _isFraction, value);
        }

        /// <summary>
        /// Dimension plane for the 3D vertical drawing, with its X axis along world Z, which is the
        /// axis the 3D meshes are split along.
        /// </summary>
        private readonly Plane RightDimensionPlane = new Plane(new Point3D(30, 0, 0), new Vector3D(0, 0, 1), new Vector3D(0, -1, 1));
        /// <summary>
        /// Dimension plane for the 2D vertical drawing; its X axis is world Y, so dimensions using
        /// it measure along Y.
        /// </summary>
        private Plane LeftDimPlane = new Plane(Point3D.Origin, new Vector3D(0, 1, 0), new Vector3D(-1, 0, 0));

        /// <summary>
        /// Supplied through IWindowManagerAware; Cancel and Save both depend on it being set.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private double _backMemberGap;
        public double BackMemberGap
        {
            get => _backMemberGap;
            set
            {
                // Every setter in this group redraws after storing the value, even when the value
                // is unchanged, unless redrawSuspended is true.
                SetProperty(ref _backMemberGap, value);
                DrawGapsAndOffsets();
            }
        }

        private double _pressurePlateGap;
        public double PressurePlateGap
        {
            get => _pressurePlateGap;
            set
            {
                SetProperty(ref _pressurePlateGap, value);
                DrawGapsAndOffsets();
            }
        }

        private double _pressurePlateOffset;
        public double PressurePlateOffset
        {
            get => _pressurePlateOffset;
            set
            {
                SetProperty(ref _pressurePlateOffset, value);
                DrawGapsAndOffsets();
            }
        }

        private OffsetDirection _pressurePlateOffsetDirection;
        public OffsetDirection PressurePlateOffsetDirection
        {
            get => _pressurePlateOffsetDirection;
            set
            {
                SetProperty(ref _pressurePlateOffsetDirection, value);
                DrawGapsAndOffsets();
            }
        }

        private double _faceCoverGap;
        public double FaceCoverGap
        {
            get => _faceCoverGap;
            set
            {
                SetProperty(ref _faceCoverGap, value);
                DrawGapsAndOffsets();
            }
        }

        private double _faceCoverOffset;
        public double FaceCoverOffset
        {
            get => _faceCoverOffset;
            set
            {
                SetProperty(ref _faceCoverOffset, value);
                DrawGapsAndOffsets();
            }
        }

        private OffsetDirection _faceCoverOffsetDirection;
        public OffsetDirection FaceCoverOffsetDirection
        {
            get => _faceCoverOffsetDirection;
            set
            {
                SetProperty(ref _faceCoverOffsetDirection, value);
                DrawGapsAndOffsets();
            }
        }

        private bool _hasFaceCover;
        /// <summary>
        /// Unlike the gap and offset setters, this setter does not redraw; the drawing routines
        /// read it the next time a gap or offset changes.
        /// </summary>
        public bool HasFaceCap
        {
            get => _hasFaceCover;
            set => SetProperty(ref _hasFaceCover, value);
        }

        private bool _hasPressurePlate;
        public bool HasPressurePlate
        {
            get => _hasPressurePlate;
            set => SetProperty(ref _hasPressurePlate, value);
        }

        private bool _hasBackMember;
        public bool HasBackMember
        {
            get => _hasBackMember;
            set => SetProperty(ref _hasBackMember, value);
        }

        /// <summary>
        /// Replaced wholesale by each drawing routine rather than edited in place.
        /// </summary>
        private ObservableEntityList _entities;
        public ObservableEntityList Entities
        {
            get => _entities;
            set => SetProperty(ref _entities, value);
        }

        public double Height { get; set; }

        private RoamingDrawingSettings _drawingSettings;
        public RoamingDrawingSettings DrawingSettings
        {
            get => _drawingSettings;
            set
            {
                // SetProperty already raises PropertyChanged when the value differs; the extra
                // call raises it even when the same instance is assigned again.
                SetProperty(ref _drawingSettings, value);
                RaisePropertyChanged(nameof(DrawingSettings));
            }
        }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Cancel()
        {
            // Returns without a result, so the caller receives no SpliceConfigurationModel.
            WindowManager.GoBack();
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        private void Save()
        {
            // Turns magnitude plus direction into a signed offset. For example, 0.5 with
            // DownOrLeft becomes -0.5.
            double pressurePlateOffset = PressurePlateOffsetDirection == OffsetDirection.UpOrRight
            ? PressurePlateOffset : -PressurePlateOffset;

            // The face cover offset is stored cumulatively. With the pressure plate at -0.5 and a
            // face cover entry of 0.25 UpOrRight, the stored value is -0.25. _onNavigatedTo
            // subtracts the pressure plate offset again to recover 0.25 UpOrRight.
            double faceCoverOffset = pressurePlateOffset +
                (FaceCoverOffsetDirection == OffsetDirection.UpOrRight ? FaceCoverOffset : -FaceCoverOffset);

            // The Has flags are not consulted here. Parts that are absent are saved with whatever
            // values were loaded or left in place.
            var result = new SpliceConfigurationModel()
            {
                BackMemberGap = BackMemberGap,
                PressurePlateGap = PressurePlateGap,
                PressurePlateOffset = pressurePlateOffset,
                FaceCoverGap = FaceCoverGap,
                FaceCoverOffset = faceCoverOffset
            };

            WindowManager.GoBack(result);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The request is expected under the "request" key. The async load is started without being
        /// awaited, so this returns before the vendor arrives.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var request = (SpliceConfigurationNavigationRequest)navigationContext.Parameters["request"];
            _onNavigatedTo(request);
        }

        /// <summary>
        /// Fills all editable properties from the request, draws the preview once, then fetches the
        /// vendor. Any exception along the way goes to the error logger instead of escaping the
        /// fire-and-forget call.
        /// </summary>
        private async Task _onNavigatedTo(SpliceConfigurationNavigationRequest request)
        {
            try
            {
                // Without this, every setter below would redraw against half-filled state, and
                // before ConfigType and the Has flags match the request.
                redrawSuspended = true;

                var model = request.SpliceConfigurationModel;

                ConfigType = request.SpliceConfigType;

                // Read through the request rather than the local model; both refer to the same
                // object.
                BackMemberGap = request.SpliceConfigurationModel.BackMemberGap;

                DrawingSettings = _userSettingsService.RoamingUserSettings.GetDrawingSettings();

                HasPressurePlate = request.HasPressurePlateSplice;

                if (HasPressurePlate == true)
                {
                    PressurePlateGap = model.PressurePlateGap;
                    // The editor holds only a non-negative magnitude; the sign is moved into the
                    // direction on the next line. Zero counts as UpOrRight.
                    PressurePlateOffset = Math.Abs(model.PressurePlateOffset);
                    PressurePlateOffsetDirection = model.PressurePlateOffset >= 0 ? OffsetDirection.UpOrRight : OffsetDirection.DownOrLeft;
                }
                else
                {
                    // With no pressure plate, gap and offset are zeroed, but the direction keeps
                    // its previous value.
                    PressurePlateGap = 0;
                    PressurePlateOffset = 0;
                }

                HasFaceCap = request.HasFaceCapSplice;

                if (HasFaceCap == true)
                {
                    // Recovers the face cover offset relative to the pressure plate by undoing the
                    // cumulative form written by Save. For example, stored -0.25 minus pressure
                    // plate -0.5 gives +0.25.
                    var faceCoverOffset = model.FaceCoverOffset - model.PressurePlateOffset;

                    FaceCoverGap = model.FaceCoverGap;
                    FaceCoverOffset = Math.Abs(faceCoverOffset);
                    FaceCoverOffsetDirection = faceCoverOffset >= 0 ? OffsetDirection.UpOrRight : OffsetDirection.DownOrLeft;
                }
                else
                {
                    // With no face cover, only the gap and the direction are reset;
                    // FaceCoverOffset keeps its previous value.
                    FaceCoverGap = 0;
                    FaceCoverOffsetDirection = OffsetDirection.UpOrRight;
                }

                // The horizontal and head/sill layouts run left to right, so their offsets are
                // labelled Right and Left; every other type uses Up and Down.
                if (ConfigType == SpliceConfigType.HorizontalPressurePlateAndCover || ConfigType == SpliceConfigType.ContinuousHeadAndSill)
                {
                    OffsetDirections = new List<DropdownItem>()
                    {
                        new DropdownItem(OffsetDirection.UpOrRight, "Right"),
                        new DropdownItem(OffsetDirection.DownOrLeft, "Left")
                    };
                }
                else
                {
                    OffsetDirections = new List<DropdownItem>()
                    {
                        new DropdownItem(OffsetDirection.UpOrRight, "Up"),
                        new DropdownItem(OffsetDirection.DownOrLeft, "Down")
                    };
                }

                // Lifted before the single explicit draw, since DrawGapsAndOffsets returns
                // immediately while suspended.
                redrawSuspended = false;

                DrawGapsAndOffsets();

                // Fetched after drawing, so the preview does not wait on the API call.
                Vendor = await _apiClient.Vendors.GetByIdAsync(request.VendorId);
            }
            catch (Exception x)
            {
                // The second argument is passed straight to the logger; its meaning lies in
                // IErrorLogger.
                await _errorLogger.Catch(x, true);
            }
            finally
            {
                // Also reached when an exception is thrown before the flag is cleared, so a failed
                // load never leaves the setters unable to redraw.
                redrawSuspended = false;
            }
        }
        #endregion

        /// <summary>
        /// Draws the horizontal splice as boxes laid along X across a 16-unit span. Each part is
        /// split into two boxes with its gap centred at the part's offset position. Pressure plate
        /// boxes sit at Y 15 and face cover boxes at Y 13.25. Two back member boxes sit behind the
        /// pressure plate.
        /// </summary>
        private void DrawHorizontalPressurePlateAndFaceCovers()
        {
            Is3D = true;

            List<Entity> entities = new List<Entity>();

            // An int, so fullHeight / 2 is integer division, which here is exactly 8.
            int fullHeight = 16;

            if (HasPressurePlate == true)
            {
                // The split point is 8 plus the signed pressure plate offset, less half the gap.
                // With offset 1 UpOrRight and gap 0.5, this gives 8.75, and the second box below
                // gets 16 - 8.75 - 0.5 = 6.75.
                double upperBlockHeight = fullHeight / 2 + (PressurePlateOffsetDirection == OffsetDirection.UpOrRight ? PressurePlateOffset : -PressurePlateOffset) - PressurePlateGap / 2;
                double lowerBlockHeight = fullHeight - upperBlockHeight - PressurePlateGap;

                // Despite the names, the box named lower takes upperBlockHeight and starts at X 0;
                // the second box starts after the gap and ends at X 16.
                Mesh lowerPressurePlateMesh = Mesh.CreateBox(upperBlockHeight, 0.375, 2.375);
                lowerPressurePlateMesh.Translate(0, 15, 0);
                lowerPressurePlateMesh.Color = Color.LimeGreen;

                Mesh upperPressurePlateMesh = Mesh.CreateBox(lowerBlockHeight, 0.375, 2.375);
                upperPressurePlateMesh.Translate(upperBlockHeight + PressurePlateGap, 15, 0);
                upperPressurePlateMesh.Color = Color.LimeGreen;

                entities.Add(lowerPressurePlateMesh);
                entities.Add(upperPressurePlateMesh);
            }

            if (HasFaceCap == true)
            {
                // The face cover split point adds its own signed offset to the pressure plate's,
                // matching the cumulative value Save produces.
                double upperBlockHeight = fullHeight / 2 + (PressurePlateOffsetDirection == OffsetDirection.UpOrRight ? PressurePlateOffset : -PressurePlateOffset)
                    + (FaceCoverOffsetDirection == OffsetDirection.UpOrRight ? FaceCoverOffset : -FaceCoverOffset) - FaceCoverGap / 2;
                double lowerBlockHeight = fullHeight - upperBlockHeight - FaceCoverGap;

                Mesh lowerFaceCoverMesh = Mesh.CreateBox(upperBlockHeight, 1, 2.5);
                lowerFaceCoverMesh.Translate(0, 13.25, 0);
                lowerFaceCoverMesh.Color = Color.LimeGreen;

                Mesh upperFaceCoverMesh = Mesh.CreateBox(lowerBlockHeight, 1, 2.5);
                upperFaceCoverMesh.Translate(upperBlockHeight + FaceCoverGap, 13.25, 0);
                upperFaceCoverMesh.Color = Color.LimeGreen;

                entities.Add(lowerFaceCoverMesh);
                entities.Add(upperFaceCoverMesh);
            }

            // Integer arithmetic gives 7. The two back member boxes span X 0.75 to 7.75 and 8.25
            // to 15.25, a fixed 0.5 gap at X 8 that does not use BackMemberGap.
            double backMemberLength = fullHeight / 2 - 1;

            Mesh lowerBackMemberMesh = Mesh.CreateBox(fullHeight / 2 - 1, 0.3125, 10);
            // The Y of 15.375 starts the box right behind the 0.375-deep pressure plate. The Z of
            // -3.8125 centres the 10-deep box on the 2.375-deep plate, at Z 1.1875.
            lowerBackMemberMesh.Translate(-backMemberLength + fullHeight / 2 - 0.25, 15 + 2 * 0.1875, -(5 - 2.375 / 2));
            lowerBackMemberMesh.Color = Color.Cyan;

            Mesh upperBackMemberMesh = Mesh.CreateBox(fullHeight / 2 - 1, 0.3125, 10);
            upperBackMemberMesh.Translate(fullHeight / 2 + 0.25, 15 + 2 * 0.1875, -(5 - 2.375 / 2));
            upperBackMemberMesh.Color = Color.Cyan;

            entities.Add(lowerBackMemberMesh);
            entities.Add(upperBackMemberMesh);

            Entities = new ObservableEntityList(entities);
        }

        /// <summary>
        /// Single redraw entry point used by all gap and offset setters and by navigation. Any
        /// ConfigType other than the two named ones falls through to the 2D vertical drawing.
        /// </summary>
        private void DrawGapsAndOffsets()
        {
            // True only while _onNavigatedTo is filling properties.
            if (redrawSuspended == true) { return; }

            if (ConfigType == SpliceConfigType.HorizontalPressurePlateAndCover)
            {
                DrawHorizontalPressurePlateAndFaceCovers();
            }
            else if (ConfigType == SpliceConfigType.ContinuousHeadAndSill)
            {
                DrawContinuousHeadSillSplice();
            }
            else
            {
                DrawVerticalSplice2D();
            }
        }

        /// <summary>
        /// Draws the vertical splice in 2D, with pieces side by side along X: face cover (0.75
        /// wide), then pressure plate (0.6), then back member (4.5). The x cursor is advanced past
        /// each piece that is drawn. Each piece is split along Y with its gap centred at its
        /// cumulative offset. Small arcs mark each gap, and dimensions show the offsets.
        /// </summary>
        private void DrawVerticalSplice2D()
        {
            List<Entity> entities = new List<Entity>();

            double pressurePlateOffset = PressurePlateOffset;

            if (PressurePlateOffsetDirection == OffsetDirection.DownOrLeft)
            {
                pressurePlateOffset = -pressurePlateOffset;
            }

            // This becomes the cumulative face cover position, that is, the pressure plate offset
            // plus the signed face cover entry.
            double faceCoverOffset;

            bool faceCoverOffsetEnteredPositiveValue;

            // The flag below is true exactly when the signed face cover shift relative to the
            // pressure plate is zero or positive. For example, DownOrLeft with an entry of -1
            // yields a +1 shift and true, while UpOrRight with -1 yields false.
            if (FaceCoverOffsetDirection == OffsetDirection.DownOrLeft)
            {
                faceCoverOffset = -FaceCoverOffset + pressurePlateOffset;
                faceCoverOffsetEnteredPositiveValue = FaceCoverOffset <= 0;
            }
            else
            {
                faceCoverOffset = FaceCoverOffset + pressurePlateOffset;
                faceCoverOffsetEnteredPositiveValue = FaceCoverOffset >= 0;

            }

            // Zero, the back member gap centre, is included so every piece's ends reach past all
            // three split points.
            double lowest = new double[] { pressurePlateOffset, faceCoverOffset, 0 }.Min();

            double highest = new double[] { pressurePlateOffset, faceCoverOffset, 0 }.Max();

            // Each piece extends 6 units past the extreme split points. With a pressure plate at 1
            // and a face cover at 1.25, all pieces span Y -6 to 7.25.
            double topLength = lowest - 6;
            double bottomLength = highest + 6;

            double x = 0;

            LinearDim linearDim = null;

            if (HasFaceCap == true)
            {
                double upperCoverOffsetLength = faceCoverOffset - FaceCoverGap / 2;
                double lowerCoverOffsetLength = faceCoverOffset + FaceCoverGap / 2;

                // Two paths per piece: one from the piece's start to the near edge of the gap, one
                // from the far edge of the gap to the piece's end.
                entities.Add(new LinearPath(new Point2D(x, topLength), new Point2D(x + 0.75, upperCoverOffsetLength)));
                entities.Add(new LinearPath(new Point2D(x, lowerCoverOffsetLength), new Point2D(x + 0.75, bottomLength)));

                // Measures from the pressure plate position to the face cover position, so it
                // shows the face cover offset relative to the plate. It is kept in linearDim so
                // the plate's dimension can avoid it.
                if (FaceCoverOffset != 0)
                {
                    var linearDim1 = new LinearDim(LeftDimPlane, new Point3D(0.75, faceCoverOffset, 0), new Point3D(0.75, pressurePlateOffset, 0),
                    new Point3D(-1, (faceCoverOffset + pressurePlateOffset) / 2, 0), 0.3)
                    { LayerName = "WBP_Dimensions" };

                    linearDim1.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
                    linearDim1.Alignment = Text.alignmentType.MiddleCenter;
                    linearDim1.LeftArrowhead = arrowheadType.ArchitecturalTick;
                    linearDim1.RightArrowhead = arrowheadType.ArchitecturalTick;
                    linearDim1.ArrowheadSize = 0.375;

                    linearDim = linearDim1;

                    entities.Add(linearDim1);
                }

                // Five arcs, stepped 0.1 apart in X, join the two gap edges and are bowed through
                // a point placed twice the gap to the left on the gap centre line. When the gap is
                // zero, none are drawn.
                for (int i = 1; i <= 5; i++)
                {
                    if (FaceCoverGap != 0)
                    {
                        Point3D factor1 = new Point3D(x + 0.1 * i, upperCoverOffsetLength, 0);
                        Point3D factor2 = new Point3D(x + 0.1 * i, lowerCoverOffsetLength, 0);

                        Arc topArc = new Arc(Plane.XY, factor1, new Point2D(factor1.X - FaceCoverGap * 2, faceCoverOffset), factor2, false);

                        entities.Add(topArc);
                    }
                }

                // Moves the cursor so the next piece is drawn to the right of this one.
                x += 0.75;
            }

            if (HasPressurePlate == true)
            {
                double upperPlateOffsetLength = pressurePlateOffset - PressurePlateGap / 2;
                double lowerPlateOffsetLength = pressurePlateOffset + PressurePlateGap / 2;

                entities.Add(new LinearPath(new Point2D(x, topLength), new Point2D(x + 0.6, upperPlateOffsetLength)));
                entities.Add(new LinearPath(new Point2D(x, lowerPlateOffsetLength), new Point2D(x + 0.6, bottomLength)));

                int top = 0;

                double bottom = pressurePlateOffset;

                // Defaults to the farther label position (-2) when there is no face cover
                // dimension to compare against.
                bool pressurePlateLinearDimensionGoesLeft = true;

                if (linearDim != null)
                {
                    // When both offsets go the same way, the plate dimension (0 to plate) and the
                    // face cover dimension (plate to cover) cover adjacent Y ranges, so both can
                    // sit at -1. When they go opposite ways, the ranges overlap and the plate
                    // dimension moves out to -2. For example, with the plate at +1 and the cover
                    // at -0.5 relative, the ranges are 0..1 and 0.5..1.
                    if (pressurePlateOffset >= 0 && faceCoverOffsetEnteredPositiveValue == true || (pressurePlateOffset < 0 && faceCoverOffsetEnteredPositiveValue == false))
                    {
                        pressurePlateLinearDimensionGoesLeft = false;
                    }
                    else
                    {
                        pressurePlateLinearDimensionGoesLeft = true;
                    }
                }

                // Measures from the back member gap centre at Y 0 to the plate position; it is
                // skipped when the plate is not offset.
                if (pressurePlateOffset != 0)
                {
                    LinearDim linearDim1 = new LinearDim(LeftDimPlane, new Point3D(0.75, top, 0), new Point3D(0.75, bottom, 0),
                        new Point3D(pressurePlateLinearDimensionGoesLeft ? -2: -1, pressurePlateOffset / 2, 0), 0.3)
                    { LayerName = "WBP_Dimensions" };

                    linearDim1.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
                    linearDim1.Alignment = Text.alignmentType.MiddleCenter;
                    linearDim1.LeftArrowhead = arrowheadType.ArchitecturalTick;
                    linearDim1.RightArrowhead = arrowheadType.ArchitecturalTick;
                    linearDim1.ArrowheadSize = 0.375;

                    entities.Add(linearDim1);
                }

                for (int i = 1; i <= 5; i++)
                {
                    if (PressurePlateGap != 0)
                    {
                        Point3D factor1 = new Point3D(x + 0.1 * i, upperPlateOffsetLength, 0);
                        Point3D factor2 = new Point3D(x + 0.1 * i, lowerPlateOffsetLength, 0);

                        Arc topArc = new Arc(Plane.XY, factor1, new Point2D(factor1.X - PressurePlateGap * 2, pressurePlateOffset), factor2, false);

                        entities.Add(topArc);
                    }
                }

                x += 0.6;
            }

            // The back member gap is always centred on Y 0; the other pieces' offsets are measured
            // from this line.
            double upper = -BackMemberGap / 2;
            double lower = BackMemberGap / 2;

            entities.Add(new LinearPath(new Point2D(x, topLength), new Point2D(x + 4.5, upper)));
            entities.Add(new LinearPath(new Point2D(x, lower), new Point2D(x + 4.5, bottomLength)));

            // The back member gets 15 arcs instead of 5, spread across more of its wider 4.5
            // width.
            for (int i = 1; i <= 15; i++)
            {
                if (BackMemberGap != 0)
                {
                    Point3D factor1 = new Point3D(x + 0.1 * i, upper, 0);
                    Point3D factor2 = new Point3D(x + 0.1 * i, lower, 0);

                    Arc topArc = new Arc(Plane.XY, factor1, new Point2D(factor1.X - BackMemberGap * 2, 0), factor2, false);

                    entities.Add(topArc);
                }
            }

            x += 4.5;

            // Dash-dot reference line along Y 0, 2 units beyond the drawing on each side, marking
            // the back member gap centre.
            entities.Add(new Line(new Point3D(-2, 0), new Point3D(x + 2, 0)) { LineTypeName = "DASHDOT", LineTypeMethod = colorMethodType.byEntity });

            Entities = new ObservableEntityList(entities);
        }

        /// <summary>
        /// Draws a scaled 3D vertical splice. Each part is two boxes split along Z: face cover at Y
        /// 0, pressure plate at Y casingLength and back member at Y twice casingLength. Each gap
        /// has its own dimension, and dash-dot guides and scale dimensions link the gap centres of
        /// neighbouring parts. Every size is derived from the average gap, so the drawing keeps its
        /// proportions whatever the units.
        /// </summary>
        private void DrawVerticalSplice3D()
        {
            Is3D = true;

            List<Entity> entities = new List<Entity>();

            double textOffsetX = 0.5;

            // The average of the three gaps. For gaps of 0.5, 0.25 and 0.25 it is 1/3, which gives
            // a height of about 11.67, a width of about 1.67 and a casingLength of 4.
            double materialSizeForScale = (BackMemberGap + FaceCoverGap + PressurePlateGap) / 3;

            double textHeight = materialSizeForScale * 1.2;

            // Dimensions are based on a reference height of 35
            var height = materialSizeForScale * 35;
            var basicWidth = materialSizeForScale * 5;
            var basicMaterialSize = materialSizeForScale * 0.8;
            var casingLength = materialSizeForScale * 12;

            var offsetHalfHeight = height / 2;

            var offsetHalfMaterialSize = basicMaterialSize / 2;

            var yMin = -basicMaterialSize;
            var yOffset = -basicMaterialSize * 3;
            var yMax = basicMaterialSize * 2;

            double pressurePlateOffset = PressurePlateOffset;

            double faceCoverOffset = FaceCoverOffset;

            if (PressurePlateOffsetDirection == OffsetDirection.DownOrLeft)
            {
                pressurePlateOffset = -pressurePlateOffset;
            }

            if (FaceCoverOffsetDirection == OffsetDirection.DownOrLeft)
            {
                faceCoverOffset = -faceCoverOffset;
            }

            // Half the height needed to fit every half-gap and offset stacked from the centre,
            // plus 0.5 of margin for text.
            double totalListingPaperThicknessWithOffsets = textOffsetX + FaceCoverGap / 2 + faceCoverOffset + PressurePlateGap / 2 + pressurePlateOffset + BackMemberGap / 2;

            // Grows the drawing when the offsets would not fit. This also covers all-zero gaps:
            // the scale is then 0, while the required height is at least 1 when the offsets are
            // zero. Sizes are rederived from height / 35, with casingLength at 8 parts here
            // against 12 above; yOffset is not rederived.
            if (height < 2 * totalListingPaperThicknessWithOffsets)
            {
                height = 2 * totalListingPaperThicknessWithOffsets;

                basicWidth = height / 7;

                var ratio = height / 35;

                basicMaterialSize = ratio * 0.8;

                casingLength = ratio * 8;

                textHeight = ratio * 1.2;

                yMin = -basicMaterialSize;
            }

            // Height of the lower back member box, so the back member gap is centred at height /
            // 2.
            var pressurePlateY = (height - BackMemberGap) / 2;

            // Reduces to height / 2 plus the plate offset minus half the plate gap. This is the
            // lower plate box's height, with the plate gap centred at the plate offset.
            var pressPlateYMin = pressurePlateY + BackMemberGap / 2 + pressurePlateOffset - PressurePlateGap / 2;

            var pressPlateYMax = height - pressPlateYMin - PressurePlateGap;

            // Here faceCoverOffset is relative, not cumulative, so the face cover split is stacked
            // on the plate's gap centre.
            var frameYMin = pressPlateYMin + PressurePlateGap / 2 + faceCoverOffset - FaceCoverGap / 2;

            var frameYMax = height - frameYMin - FaceCoverGap;

            // CreateBox takes X, Y and Z sizes, so the Z size is each piece's length along the
            // split axis. Each second box is translated up by its first box's length plus the gap.
            Mesh frameDepthMesh1 = Mesh.CreateBox(basicWidth, basicMaterialSize, frameYMin);
            frameDepthMesh1.LayerName = "WBP_Frame";

            Mesh frameDepthMesh2 = Mesh.CreateBox(basicWidth, basicMaterialSize, frameYMax);
            frameDepthMesh2.Translate(0, 0, FaceCoverGap + frameYMin);
            frameDepthMesh2.LayerName = "WBP_Frame";

            Mesh pressurePlateDepthMesh1 = Mesh.CreateBox(basicWidth, basicMaterialSize, pressPlateYMin);
            pressurePlateDepthMesh1.Translate(0, casingLength, 0);
            pressurePlateDepthMesh1.LayerName = "WBP_Frame";

            Mesh pressurePlateDepthMesh2 = Mesh.CreateBox(basicWidth, basicMaterialSize, pressPlateYMax);
            pressurePlateDepthMesh2.Translate(0, casingLength, PressurePlateGap + pressPlateYMin);
            pressurePlateDepthMesh2.LayerName = "WBP_Frame";

            // The back member boxes are 3 × basicWidth deep in Y, much deeper than the 0.8-scale
            // material of the other parts.
            Mesh backMemberXMesh = Mesh.CreateBox(basicWidth, 3 * basicWidth, pressurePlateY);
            backMemberXMesh.Translate(0, casingLength * 2, 0);
            backMemberXMesh.LayerName = "WBP_Frame";

            Mesh backMemberXMesh2 = Mesh.CreateBox(basicWidth, 3 * basicWidth, pressurePlateY);
            backMemberXMesh2.Translate(0, casingLength * 2, BackMemberGap + pressurePlateY);
            backMemberXMesh2.LayerName = "WBP_Frame";

            entities.Add(pressurePlateDepthMesh1);
            entities.Add(pressurePlateDepthMesh2);
            entities.Add(frameDepthMesh1);
            entities.Add(frameDepthMesh2);
            entities.Add(backMemberXMesh);
            entities.Add(backMemberXMesh2);

            LinearDim faceCoverDimension = new LinearDim(RightDimensionPlane, new Point3D(basicWidth, 0, frameYMin), new Point3D(0, 0, frameYMin + FaceCoverGap),
                new Point3D(0, yMin - basicWidth, frameYMin + FaceCoverGap / 2), textHeight);

            LinearDim pressurePlateDimension = new LinearDim(RightDimensionPlane, new Point3D(basicWidth, casingLength, pressPlateYMin), new Point3D(0, casingLength, pressPlateYMin + PressurePlateGap),
                new Point3D(0, yMin + casingLength - basicWidth, pressPlateYMin + PressurePlateGap / 2), textHeight);

            LinearDim backMemberLinearDimension = new LinearDim(RightDimensionPlane, new Point3D(basicWidth, casingLength * 2, pressurePlateY), new Point3D(0, casingLength * 2, pressurePlateY + BackMemberGap),
                new Point3D(0, yMin + casingLength * 2 - basicWidth, pressurePlateY + BackMemberGap / 2), textHeight);

            // Measures between the pressure plate and face cover gap centres, so it reads the face
            // cover's relative offset; scaleLinearDimension2 does the same for the back member and
            // plate. Their extension lines are hidden because dash-dot guide lines are drawn
            // instead.
            LinearDim scaleLinearDimension = new LinearDim(RightDimensionPlane, new Point3D(basicWidth, casingLength, pressPlateYMin + PressurePlateGap / 2), new Point3D(basicWidth, 0, frameYMin + FaceCoverGap /2),
                new Point3D(0, yOffset + casingLength / 2,(pressPlateYMin + PressurePlateGap /2 + frameYMin + FaceCoverGap / 2)/2), textHeight);

            scaleLinearDimension.ShowExtLine1 = false;
            scaleLinearDimension.ShowExtLine2 = false;

            Line scaleLine1 = new Line(basicWidth, casingLength, pressPlateYMin + PressurePlateGap / 2, basicWidth, 0 + yMax, pressPlateYMin + PressurePlateGap / 2)
            { LineTypeMethod = colorMethodType.byEntity, LineTypeName = "DASHDOT" };

            Line scaleLine2 = new Line(basicWidth, 0, frameYMin  + FaceCoverGap / 2, basicWidth, casingLength, frameYMin + FaceCoverGap / 2) { LineTypeMethod = colorMethodType.byEntity, LineTypeName = "DASHDOT" };

            LinearDim scaleLinearDimension2 = new LinearDim(RightDimensionPlane, new Point3D(basicWidth, casingLength * 2 + 3 * basicWidth, pressurePlateY + BackMemberGap / 2), new Point3D(basicWidth, casingLength, pressPlateYMin + PressurePlateGap / 2),
                new Point3D(0, yOffset + casingLength + casingLength / 2, (pressurePlateY + BackMemberGap / 2 + pressPlateYMin + PressurePlateGap / 2) / 2), textHeight);

            scaleLinearDimension2.ShowExtLine1 = false;
            scaleLinearDimension2.ShowExtLine2 = false;

            Line scaleLine3 = new Line(basicWidth, casingLength * 2 + 3 * basicWidth, pressurePlateY + BackMemberGap / 2, basicWidth, casingLength + basicMaterialSize + yMax, pressurePlateY + BackMemberGap / 2)
            { LineTypeMethod = colorMethodType.byEntity, LineTypeName = "DASHDOT" };

            Line scaleLine4 = new Line(basicWidth, casingLength, pressPlateYMin + PressurePlateGap / 2, basicWidth, casingLength * 2, pressPlateYMin + PressurePlateGap / 2) { LineTypeMethod = colorMethodType.byEntity, LineTypeName = "DASHDOT" };

            scaleLinearDimension.ExtLineExt = 0;
            scaleLinearDimension2.ExtLineExt = 0;

            // In metric mode, dimensions are plain decimals with a " mm" suffix; otherwise they
            // use feet-inch fractions in 64ths.
            if (IsFraction == false)
            {
                faceCoverDimension.LinearDimensionUnits = linearDimensionUnitsType.Decimal;
                faceCoverDimension.TextSuffix = " mm";

                pressurePlateDimension.LinearDimensionUnits = linearDimensionUnitsType.Decimal;
                pressurePlateDimension.TextSuffix = " mm";

                backMemberLinearDimension.LinearDimensionUnits = linearDimensionUnitsType.Decimal;
                backMemberLinearDimension.TextSuffix = " mm";

                scaleLinearDimension.LinearDimensionUnits = linearDimensionUnitsType.Decimal;
                scaleLinearDimension.TextSuffix = " mm";

                scaleLinearDimension2.LinearDimensionUnits = linearDimensionUnitsType.Decimal;
                scaleLinearDimension2.TextSuffix = " mm";
            }
            else
            {
                faceCoverDimension.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
                pressurePlateDimension.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
                backMemberLinearDimension.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
                scaleLinearDimension.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
                scaleLinearDimension2.LinearDimensionUnits = linearDimensionUnitsType.decimalFeetInchFraction64;
            }

            // Labels sit beside each part's boxes, offset by half the text height so they are
            // centred on the part.
            Text frameType = new Text(basicWidth + basicMaterialSize / 2, basicMaterialSize / 2 - (textHeight + 0.5) / 2, 0, "Face Cover", textHeight + 0.5);

            Text plateGlassType = new Text(basicWidth + basicMaterialSize / 2, casingLength + basicMaterialSize / 2 - (textHeight + 0.5) / 2, 0, "Pressure Plate", textHeight + 0.5);

            Text backMemberType = new Text(basicWidth + basicMaterialSize / 2, casingLength * 2 + 3 * basicWidth / 2 - (textHeight + 0.5) / 2, 0, "Back Member", textHeight + 0.5);

            entities.Add(pressurePlateDimension);
            entities.Add(scaleLinearDimension2);
            entities.Add(scaleLine3);
            entities.Add(scaleLine4);
            entities.Add(plateGlassType);

            entities.Add(faceCoverDimension);
            entities.Add(scaleLinearDimension);
            entities.Add(scaleLine1);
            entities.Add(scaleLine2);
            entities.Add(frameType);

            entities.Add(backMemberLinearDimension);
            entities.Add(backMemberType);

            Entities = new ObservableEntityList(entities);
        }

        /// <summary>
        /// Draws the continuous head/sill splice. Two white back boxes split across a 16-unit span
        /// at X 8, with BackMemberGap centred there. The same pressure plate and face cover boxes
        /// as the horizontal drawing are placed in front.
        /// </summary>
        private void DrawContinuousHeadSillSplice()
        {
            Is3D = true;

            List<Entity> entities = new List<Entity>();

            double fullHeight = 16;

            // With a gap of 0.5, the left box is 7.75 long and the right box also 7.75, starting
            // at X 8.25; the gap itself is not offset.
            double leftWidth = fullHeight / 2 - BackMemberGap / 2;
            double rightWidth = fullHeight - leftWidth - BackMemberGap;

            // At Y 19.5 and 4.5 deep, behind the pressure plate (Y 15) and face cover (Y 13.25).
            Mesh leftMesh = Mesh.CreateBox(leftWidth, 4.5, 2.5);
            leftMesh.Translate(0, 19.5, 0);
            leftMesh.Color = Color.White;

            Mesh rightMesh = Mesh.CreateBox(rightWidth, 4.5, 2.5);
            rightMesh.Translate(leftWidth + BackMemberGap, 19.5, 0);
            rightMesh.Color = Color.White;

            entities.Add(leftMesh);
            entities.Add(rightMesh);
            // Identical arithmetic to DrawHorizontalPressurePlateAndFaceCovers; fullHeight is a
            // double here, which gives the same 8 for the split centre.
            if (HasPressurePlate == true)
            {
                double upperBlockHeight = fullHeight / 2 + (PressurePlateOffsetDirection == OffsetDirection.UpOrRight ? PressurePlateOffset : -PressurePlateOffset) - PressurePlateGap / 2;
                double lowerBlockHeight = fullHeight - upperBlockHeight - PressurePlateGap;

                Mesh upper = Mesh.CreateBox(upperBlockHeight, 0.375, 2.375);
                upper.Translate(0, 15, 0);
                upper.Color = Color.LimeGreen;

                Mesh lower = Mesh.CreateBox(lowerBlockHeight, 0.375, 2.375);
                lower.Translate(upperBlockHeight + PressurePlateGap, 15, 0);
                lower.Color = Color.LimeGreen;

                entities.Add(upper);
                entities.Add(lower);
            }

            if (HasFaceCap == true)
            {
                double upperBlockHeight = fullHeight / 2 + (PressurePlateOffsetDirection == OffsetDirection.UpOrRight ? PressurePlateOffset : -PressurePlateOffset)
                    + (FaceCoverOffsetDirection == OffsetDirection.UpOrRight ? FaceCoverOffset : -FaceCoverOffset) - FaceCoverGap / 2;
                double lowerBlockHeight = fullHeight - upperBlockHeight - FaceCoverGap;

                Mesh upper = Mesh.CreateBox(upperBlockHeight, 1, 2.5);
                upper.Translate(0, 13.25, 0);
                upper.Color = Color.LimeGreen;

                Mesh lower = Mesh.CreateBox(lowerBlockHeight, 1, 2.5);
                lower.Translate(upperBlockHeight + FaceCoverGap, 13.25, 0);
                lower.Color = Color.LimeGreen;

                entities.Add(upper);
                entities.Add(lower);
            }

            Entities = new ObservableEntityList(entities);
        }

        #region INavigationAware
        /// <summary>
        /// Returning true lets Prism reuse an existing instance for any request; OnNavigatedTo then
        /// reloads all state from the new request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Only updates the flag. The current drawing is not rebuilt, so a unit change shows up on
        /// the next redraw; of the drawing routines, only DrawVerticalSplice3D reads it.
        /// </summary>
        private void IsFractionHandler(bool value)
        {
            IsFraction = value;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Set in the constructor and read during construction and navigation; it is separate from
        /// UserSettingsService below and its backing field.
        /// </summary>
        public IUserSettingsService _userSettingsService { get; set; }

        private IUserSettingsService userSettingsService;
        public IUserSettingsService UserSettingsService
        {
            get { return userSettingsService; }
            set { SetProperty(ref userSettingsService, value); }
        }

        #endregion
        /// <summary>
        /// Set to true by each mesh-based drawing routine.
        /// </summary>
        public bool Is3D { get; set; }

        /// <summary>
        /// Checked by DrawGapsAndOffsets. It is set only by _onNavigatedTo, whose finally block
        /// always clears it again.
        /// </summary>
        private bool redrawSuspended = false;
    }
}
