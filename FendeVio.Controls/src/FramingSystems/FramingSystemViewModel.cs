/*
 * Holds the editable values of one framing system for data binding, built on MvvmLight's
 * ViewModelBase, whose Set stores a new value and raises PropertyChanged only when it differs from
 * the old one under default equality. Most properties are independent fields with plain change
 * notification. The receptor and adjustment flags are the exception: they feed four read-only
 * properties, CanAdjustVerticalsAtSill, CanAdjustVerticalsAtHead,
 * WallJambsCanInterruptSillReceptor and WallJambsCanInterruptHeadReceptor, and the first two in
 * turn gate the two receptor adjustments that VerticalAdjustment sums. The derived getters compute
 * on every read and keep no state, so each input setter must raise notifications for the
 * properties that read it. The class does no validation, range checks or persistence; values are
 * stored exactly as assigned.
 */
using GalaSoft.MvvmLight;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Bindable state for one framing system: profiles, caulk joints, stops, daylight additions and
    /// receptor settings. Several setters also raise change notifications for derived properties
    /// that read them.
    /// </summary>
    public class FramingSystemViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Identity fields. Nothing in this class reads them beyond their own properties, so
        /// changing one raises only its own notification.
        /// </summary>
        private int _id;
        private int _originalFrameId;
        private int _jobId;
        private int _elevationId;
        private string _description;
        private string _frameType;
        private string _glazingMethod;
        private string _glassPosition;
        private string _notes;

        /// <summary>
        /// Measurement fields as doubles. Nothing here checks their range, so zero or negative
        /// values are stored and returned as given.
        /// </summary>
        private double _profile;
        private double _depth;
        private double _glassThickness;
        private double _headProfile;
        private double _horizontalProfile;
        private double _horizontalProfile2;
        private double _horizontalProfile3;
        private double _horizontalProfile4;
        private double _sillProfile;
        private double _leftWallJambProfile;
        private double _rightWallJambProfile;
        private double _verticalProfile;
        private double _leftCaulkJoint;
        private double _rightCaulkJoint;
        private double _topCaulkJoint;
        private double _bottomCaulkJoint;
        private double _leftStopProfile;
        private double _rightStopProfile;
        private double _topStopProfile;
        private double _bottomStopProfile;
        private bool _useStopsOnAllLites;
        private string _webAddress;
        private double _verticalAddToDaylight;
        private double _horizontalAddToDaylight;

        /// <summary>
        /// Flags read by the derived getters further down; a setter for any of these must notify
        /// every derived property that reads it, or bound views keep showing stale results.
        /// </summary>
        private bool _hasHeadReceptor;
        private bool _hasSillReceptor;
        private double _headReceptorProfile;
        private double _sillReceptorProfile;
        /// <summary>
        /// These two hold the raw entered values. Their properties may read 0 while the matching
        /// adjustment is disabled, but the fields keep what was entered.
        /// </summary>
        private double _verticalAdjustmentAtHead;
        private double _verticalTrimAtSillReceptor;
        private bool _adjustVerticals;
        private bool _adjustWallJambs;
        private bool _wallJambsInterruptHead;
        private bool _wallJambsInterruptHeadReceptor;
        private bool _doorJambsInterruptHeadReceptor;
        private bool _wallJambsInterruptSill;
        private bool _wallJambsInterruptSillReceptor;
        private bool _doorJambsInterruptSillReceptor;

        /// <summary>
        /// Stored as an int, unlike the double measurements above, so it holds only whole values.
        /// </summary>
        private int _linealComponentSpacing;
        #endregion
        #region Properties

        public int Id
        {
            get { return _id; }
            set
            {
                // Set returns without notifying when the new value equals the current one; most
                // properties below follow this same one-line pattern.
                Set(() => Id, ref _id, value);
            }
        }
        public int OriginalFrameId
        {
            get { return _originalFrameId; }
            set
            {
                Set(() => OriginalFrameId, ref _originalFrameId, value);
            }
        }
        /// <summary>
        /// Hand-written equivalent of Set: notifies only when the value actually changes.
        /// </summary>
        public int JobId
        {
            get { return _jobId; }
            set
            {
                if (_jobId != value)
                {
                    _jobId = value;
                    RaisePropertyChanged(() => JobId);
                }
            }
        }
        public int ElevationId
        {
            get { return _elevationId; }
            set
            {
                Set(() => ElevationId, ref _elevationId, value);
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                // Strings compare by content under default equality, so assigning an equal string
                // raises nothing, while a difference only in case or whitespace counts as a
                // change.
                Set(() => Description, ref _description, value);
            }
        }
        public string FrameType
        {
            get { return _frameType; }
            set
            {
                Set(() => FrameType, ref _frameType, value);
            }
        }
        public string GlazingMethod
        {
            get { return _glazingMethod; }
            set
            {
                Set(() => GlazingMethod, ref _glazingMethod, value);
            }
        }
        public string GlassPosition
        {
            get { return _glassPosition; }
            set
            {
                Set(() => GlassPosition, ref _glassPosition, value);
            }
        }
        public string Notes
        {
            get { return _notes; }
            set
            {
                Set(() => Notes, ref _notes, value);
            }
        }
        public double Profile
        {
            get { return _profile; }
            set
            {
                // Doubles compare exactly, so even a tiny floating-point difference such as 0.1 +
                // 0.2 against 0.3 counts as a change and raises a notification.
                Set(() => Profile, ref _profile, value);
            }
        }
        public double Depth
        {
            get { return _depth; }
            set
            {
                Set(() => Depth, ref _depth, value);
            }
        }
        public double GlassThickness
        {
            get { return _glassThickness; }
            set
            {
                Set(() => GlassThickness, ref _glassThickness, value);
            }
        }
        public double HeadProfile
        {
            get { return _headProfile; }
            set
            {
                Set(() => HeadProfile, ref _headProfile, value);
            }
        }
        public double HorizontalProfile
        {
            get { return _horizontalProfile; }
            set
            {
                Set(() => HorizontalProfile, ref _horizontalProfile, value);
            }
        }
        public double HorizontalProfile2
        {
            get { return _horizontalProfile2; }
            set
            {
                Set(() => HorizontalProfile2, ref _horizontalProfile2, value);
            }
        }
        public double HorizontalProfile3
        {
            get { return _horizontalProfile3; }
            set
            {
                Set(() => HorizontalProfile3, ref _horizontalProfile3, value);
            }
        }
        public double HorizontalProfile4
        {
            get { return _horizontalProfile4; }
            set
            {
                Set(() => HorizontalProfile4, ref _horizontalProfile4, value);
            }
        }
        public double SillProfile
        {
            get { return _sillProfile; }
            set
            {
                Set(() => SillProfile, ref _sillProfile, value);
            }
        }
        public double LeftWallJambProfile
        {
            get { return _leftWallJambProfile; }
            set
            {
                Set(() => LeftWallJambProfile, ref _leftWallJambProfile, value);
            }
        }
        public double RightWallJambProfile
        {
            get { return _rightWallJambProfile; }
            set
            {
                Set(() => RightWallJambProfile, ref _rightWallJambProfile, value);
            }
        }
        public double VerticalProfile
        {
            get { return _verticalProfile; }
            set
            {
                Set(() => VerticalProfile, ref _verticalProfile, value);
            }
        }
        public double LeftCaulkJoint
        {
            get { return _leftCaulkJoint; }
            set
            {
                Set(() => LeftCaulkJoint, ref _leftCaulkJoint, value);
            }
        }
        public double RightCaulkJoint
        {
            get { return _rightCaulkJoint; }
            set
            {
                Set(() => RightCaulkJoint, ref _rightCaulkJoint, value);
            }
        }
        public double TopCaulkJoint
        {
            get { return _topCaulkJoint; }
            set
            {
                Set(() => TopCaulkJoint, ref _topCaulkJoint, value);
            }
        }
        public double BottomCaulkJoint
        {
            get { return _bottomCaulkJoint; }
            set
            {
                Set(() => BottomCaulkJoint, ref _bottomCaulkJoint, value);
            }
        }
        public double LeftStopProfile
        {
            get { return _leftStopProfile; }
            set
            {
                Set(() => LeftStopProfile, ref _leftStopProfile, value);
            }
        }
        public double RightStopProfile
        {
            get { return _rightStopProfile; }
            set
            {
                Set(() => RightStopProfile, ref _rightStopProfile, value);
            }
        }
        public double TopStopProfile
        {
            get { return _topStopProfile; }
            set
            {
                Set(() => TopStopProfile, ref _topStopProfile, value);
            }
        }
        public double BottomStopProfile
        {
            get { return _bottomStopProfile; }
            set
            {
                Set(() => BottomStopProfile, ref _bottomStopProfile, value);
            }
        }
        public bool UseStopsOnAllLites
        {
            get { return _useStopsOnAllLites; }
            set
            {
                Set(() => UseStopsOnAllLites, ref _useStopsOnAllLites, value);
            }
        }
        public string WebAddress
        {
            get { return _webAddress; }
            set
            {
                // Stored as given; no format check is applied to the address.
                Set(() => WebAddress, ref _webAddress, value);
            }
        }
        public double VerticalAddToDaylight
        {
            get { return _verticalAddToDaylight; }
            set
            {
                // No derived property in this class reads VerticalAddToDaylight or
                // HorizontalAddToDaylight, so each setter notifies only itself.
                Set(() => VerticalAddToDaylight, ref _verticalAddToDaylight, value);
            }
        }
        public double HorizontalAddToDaylight
        {
            get { return _horizontalAddToDaylight; }
            set
            {
                Set(() => HorizontalAddToDaylight, ref _horizontalAddToDaylight, value);
            }
        }
        /// <summary>
        /// Head receptor settings gate the head adjustment, so turning this on or off also notifies
        /// CanAdjustVerticalsAtHead, VerticalAdjustmentAtHead and
        /// WallJambsCanInterruptHeadReceptor.
        /// </summary>
        public bool HasHeadReceptor
        {
            get { return _hasHeadReceptor; }
            set
            {
                if (_hasHeadReceptor != value)
                {
                    _hasHeadReceptor = value;
                    RaisePropertyChanged(() => HasHeadReceptor);
                    RaisePropertyChanged(() => CanAdjustVerticalsAtHead);
                    RaisePropertyChanged(() => VerticalAdjustmentAtHead);
                    RaisePropertyChanged(() => WallJambsCanInterruptHeadReceptor);
                }
            }
        }
        /// <summary>
        /// Sill counterpart of HasHeadReceptor: also notifies every derived sill property that
        /// reads this flag.
        /// </summary>
        public bool HasSillReceptor
        {
            get { return _hasSillReceptor; }
            set
            {
                if (_hasSillReceptor != value)
                {
                    _hasSillReceptor = value;
                    RaisePropertyChanged(() => HasSillReceptor);
                    RaisePropertyChanged(() => CanAdjustVerticalsAtSill);
                    RaisePropertyChanged(() => VerticalTrimAtSillReceptor);
                    RaisePropertyChanged(() => WallJambsCanInterruptSillReceptor);
                }
            }
        }
        /// <summary>
        /// Unlike SillReceptorProfile, which VerticalAdjustment reads, no derived property in this
        /// class reads HeadReceptorProfile.
        /// </summary>
        public double HeadReceptorProfile
        {
            get { return _headReceptorProfile; }
            set
            {
                Set(() => HeadReceptorProfile, ref _headReceptorProfile, value);
            }
        }
        public double SillReceptorProfile
        {
            get { return _sillReceptorProfile; }
            set
            {
                Set(() => SillReceptorProfile, ref _sillReceptorProfile, value);
            }
        }
        /// <summary>
        /// Reads as 0 whenever the head adjustment is not allowed, but the stored value is kept, so
        /// it reappears once the adjustment is allowed again.
        /// </summary>
        public double VerticalAdjustmentAtHead
        {
            get
            {
                // Example: HasHeadReceptor true with AdjustVerticals and AdjustWallJambs both
                // false, and 0.25 stored, reads 0; setting AdjustWallJambs to true makes it read
                // 0.25 again without reassigning it.
                if (!CanAdjustVerticalsAtHead) return 0;
                return _verticalAdjustmentAtHead;
            }
            set
            {
                // Set compares against the raw field, not the clamped getter. With 0.25 stored
                // while disabled, assigning 0 still changes the field to 0 and notifies, even
                // though the property already read 0.
                Set(() => VerticalAdjustmentAtHead, ref _verticalAdjustmentAtHead, value);
            }
        }
        /// <summary>
        /// Same rule as VerticalAdjustmentAtHead: reads 0 while CanAdjustVerticalsAtSill is false,
        /// and the stored value is not lost.
        /// </summary>
        public double VerticalTrimAtSillReceptor
        {
            get
            {
                // Example: with HasSillReceptor false this reads 0 whatever is stored, because
                // CanAdjustVerticalsAtSill requires the sill receptor.
                if (!CanAdjustVerticalsAtSill) return 0;
                return _verticalTrimAtSillReceptor;
            }
            set
            {
                // As with the head adjustment, assignment always writes the raw field, even while
                // the getter is clamped to 0.
                Set(() => VerticalTrimAtSillReceptor, ref _verticalTrimAtSillReceptor, value);
            }
        }
        /// <summary>
        /// Either this or AdjustWallJambs enables the receptor adjustments, so both setters notify
        /// the same four derived properties.
        /// </summary>
        public bool AdjustVerticals
        {
            get { return _adjustVerticals; }
            set
            {
                if (_adjustVerticals != value)
                {
                    _adjustVerticals = value;
                    // Only the two CanAdjust properties and the two clamped adjustments depend on
                    // this flag; the interrupt properties do not, so they are not notified.
                    RaisePropertyChanged(() => AdjustVerticals);
                    RaisePropertyChanged(() => CanAdjustVerticalsAtSill);
                    RaisePropertyChanged(() => CanAdjustVerticalsAtHead);
                    RaisePropertyChanged(() => VerticalTrimAtSillReceptor);
                    RaisePropertyChanged(() => VerticalAdjustmentAtHead);
                }
            }
        }
        public bool AdjustWallJambs
        {
            get { return _adjustWallJambs; }
            set
            {
                if (_adjustWallJambs != value)
                {
                    _adjustWallJambs = value;
                    // Same four dependents as AdjustVerticals, because both flags enter the same
                    // OR in CanAdjustVerticalsAtSill and CanAdjustVerticalsAtHead.
                    RaisePropertyChanged(() => AdjustWallJambs);
                    RaisePropertyChanged(() => CanAdjustVerticalsAtSill);
                    RaisePropertyChanged(() => CanAdjustVerticalsAtHead);
                    RaisePropertyChanged(() => VerticalTrimAtSillReceptor);
                    RaisePropertyChanged(() => VerticalAdjustmentAtHead);
                }
            }
        }
        /// <summary>
        /// WallJambsCanInterruptHeadReceptor reads this flag, so this setter also notifies it.
        /// </summary>
        public bool WallJambsInterruptHead
        {
            get { return _wallJambsInterruptHead; }
            set
            {
                // Set returns true only when the value changed, so the dependent notification
                // fires only on a real change.
                if (Set(() => WallJambsInterruptHead, ref _wallJambsInterruptHead, value))
                    RaisePropertyChanged(() => WallJambsCanInterruptHeadReceptor);
            }
        }
        public bool WallJambsInterruptHeadReceptor
        {
            get { return _wallJambsInterruptHeadReceptor; }
            set
            {
                // Despite the similar name, WallJambsCanInterruptHeadReceptor does not read this
                // flag; it reads HasHeadReceptor and WallJambsInterruptHead. So this setter
                // notifies only itself.
                Set(() => WallJambsInterruptHeadReceptor, ref _wallJambsInterruptHeadReceptor, value);
            }
        }
        public bool DoorJambsInterruptHeadReceptor
        {
            get { return _doorJambsInterruptHeadReceptor; }
            set
            {
                // Hand-written like JobId; no derived property reads the door-jamb flags, so no
                // further notifications are needed.
                if (_doorJambsInterruptHeadReceptor != value)
                {
                    _doorJambsInterruptHeadReceptor = value;
                    RaisePropertyChanged(() => DoorJambsInterruptHeadReceptor);
                }
            }
        }
        /// <summary>
        /// Like WallJambsInterruptHead, this setter also notifies
        /// WallJambsCanInterruptSillReceptor.
        /// </summary>
        public bool WallJambsInterruptSill
        {
            get { return _wallJambsInterruptSill; }
            set
            {
                // Same pattern as WallJambsInterruptHead: the sill receptor notification is raised
                // only when Set reports a change.
                if (Set(() => WallJambsInterruptSill, ref _wallJambsInterruptSill, value))
                    RaisePropertyChanged(() => WallJambsCanInterruptSillReceptor);
            }
        }
        public bool WallJambsInterruptSillReceptor
        {
            get { return _wallJambsInterruptSillReceptor; }
            set
            {
                // Not read by WallJambsCanInterruptSillReceptor, which uses HasSillReceptor and
                // WallJambsInterruptSill instead.
                Set(() => WallJambsInterruptSillReceptor, ref _wallJambsInterruptSillReceptor, value);
            }
        }
        public bool DoorJambsInterruptSillReceptor
        {
            get { return _doorJambsInterruptSillReceptor; }
            set
            {
                if (_doorJambsInterruptSillReceptor != value)
                {
                    _doorJambsInterruptSillReceptor = value;
                    RaisePropertyChanged(() => DoorJambsInterruptSillReceptor);
                }
            }
        }
        public int LinealComponentSpacing
        {
            get { return _linealComponentSpacing; }
            set
            {
                // Set compares whole numbers here, so assigning the same spacing twice raises
                // nothing.
                Set(() => LinealComponentSpacing, ref _linealComponentSpacing, value);
            }
        }
        /// <summary>
        /// True only when a sill receptor exists and either verticals or wall jambs are being
        /// adjusted.
        /// </summary>
        public bool CanAdjustVerticalsAtSill
        {
            get { return HasSillReceptor && (AdjustVerticals || AdjustWallJambs); }
        }
        public bool CanAdjustVerticalsAtHead
        {
            // Example: with HasHeadReceptor false this is false for every combination of the two
            // adjust flags; with it true, either flag alone is enough.
            get { return HasHeadReceptor && (AdjustVerticals || AdjustWallJambs); }
        }
        public bool WallJambsCanInterruptSillReceptor
        {
            // Notified from both of its inputs, the HasSillReceptor and WallJambsInterruptSill
            // setters.
            get { return HasSillReceptor && WallJambsInterruptSill; }
        }
        public bool WallJambsCanInterruptHeadReceptor
        {
            // Notified from the HasHeadReceptor and WallJambsInterruptHead setters, which are its
            // only inputs.
            get { return HasHeadReceptor && WallJambsInterruptHead; }
        }
        /// <summary>
        /// Computed on each read and never notified. Example: sill receptor 1.5, sill trim 0.25,
        /// head adjustment 0.125 gives 1.5 - 0.25 + 0.125 = 1.375. With both receptor adjustments
        /// disabled it equals SillReceptorProfile.
        /// </summary>
        public double VerticalAdjustment
        {
            // The two adjustment terms are read through their clamped getters. Example: a sill
            // receptor without a head receptor, AdjustVerticals on, with 1.5, 0.25 and 0.125
            // entered, gives 1.5 - 0.25 + 0 = 1.25, since the head term reads 0.
            get { return SillReceptorProfile - VerticalTrimAtSillReceptor + VerticalAdjustmentAtHead; }
        }

        #endregion
        /// <summary>
        /// Plain auto-properties: changes to them raise no change notification.
        /// </summary>
        public string HeadDetailFilePath { get; set; }
        /// <summary>
        /// Each framing part has a file-path and label pair. Horizontal2 is the only numbered
        /// horizontal with such a pair, although HorizontalProfile2 to HorizontalProfile4 all exist
        /// above.
        /// </summary>
        public string HeadDetailLabel { get; set; }
        public string HorizontalDetailFilePath { get; set; }
        public string HorizontalDetailLabel { get; set; }
        public string SillDetailFilePath { get; set; }
        public string SillDetailLabel { get; set; }
        public string LeftWallJambDetailFilePath { get; set; }
        public string LeftWallJambDetailLabel { get; set; }
        public string VerticalDetailFilePath { get; set; }
        public string VerticalDetailLabel { get; set; }
        public string RightWallJambDetailFilePath { get; set; }
        public string RightWallJambDetailLabel { get; set; }
        public string Horizontal2DetailFilePath { get; set; }
        public string Horizontal2DetailLabel { get; set; }
        /// <summary>
        /// The system-level detail pair sits beside the per-part pairs and follows the same
        /// file-path and label layout.
        /// </summary>
        public string SystemDetailFilePath { get; set; }
        public string SystemDetailLabel { get; set; }
        /// <summary>
        /// A plain auto-property like the detail pairs, so toggling it raises no change
        /// notification for bound views.
        /// </summary>
        public bool Favorites { get; set; }
        /// <summary>
        /// Stored as given. Nothing in this class combines it with the detail file paths above.
        /// </summary>
        public string DetailsDirectory { get; set; }
    }
}
