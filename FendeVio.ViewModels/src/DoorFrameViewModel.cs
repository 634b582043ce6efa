/*
 * Holds the editable values of one door frame as bindable properties on ValidatableViewModel.
 * Every property has a private backing field, and its setter writes only through the base class's
 * Set helper. Set is what raises PropertyChanged: PartViewModel, which has the same base, reacts
 * to a property written this way. There is no constructor logic, method or cross-property rule, so
 * no value is computed or kept in step with another. Identifiers, geometry, detail labels, detail
 * file paths and bookkeeping values are stored exactly as assigned and are only as consistent as
 * the code that fills them.
 */
using FendeVio.UIFramework.Mvvm;
using System;

namespace FendeVio.ViewModels
{
    public class DoorFrameViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Id and OriginalId are independent ints. Nothing here copies one into the other, so code
        /// that compares them must set both.
        /// </summary>
        private int _Id;
        public int Id
        {
            get => _Id;
            set => Set(ref _Id, value);
        }

        private int _OriginalId;
        public int OriginalId
        {
            get => _OriginalId;
            set => Set(ref _OriginalId, value);
        }

        /// <summary>
        /// JobId and ElevationId are not validated, and an instance whose values were never
        /// assigned reads 0 for each.
        /// </summary>
        private int _JobId;
        public int JobId
        {
            get => _JobId;
            set => Set(ref _JobId, value);
        }

        private int _ElevationId;
        public int ElevationId
        {
            get => _ElevationId;
            set => Set(ref _ElevationId, value);
        }

        /// <summary>
        /// Profile has no range check, so negative or NaN values are kept as given.
        /// </summary>
        private float _Profile;
        public float Profile
        {
            get => _Profile;
            set => Set(ref _Profile, value);
        }

        /// <summary>
        /// EntranceType, PivotType, Closure and the other strings start as null, not empty, until
        /// they are assigned, so readers must handle null.
        /// </summary>
        private string _EntranceType;
        public string EntranceType
        {
            get => _EntranceType;
            set => Set(ref _EntranceType, value);
        }

        private string _PivotType;
        public string PivotType
        {
            get => _PivotType;
            set => Set(ref _PivotType, value);
        }

        private string _Closure;
        public string Closure
        {
            get => _Closure;
            set => Set(ref _Closure, value);
        }

        private string _Description;
        public string Description
        {
            get => _Description;
            set => Set(ref _Description, value);
        }

        private int _Panel;
        public int Panel
        {
            get => _Panel;
            set => Set(ref _Panel, value);
        }

        private string _Hinge;
        public string Hinge
        {
            get => _Hinge;
            set => Set(ref _Hinge, value);
        }

        private string _Swing;
        public string Swing
        {
            get => _Swing;
            set => Set(ref _Swing, value);
        }

        private string _Style;
        public string Style
        {
            get => _Style;
            set => Set(ref _Style, value);
        }

        private float _Width;
        public float Width
        {
            get => _Width;
            set => Set(ref _Width, value);
        }

        private float _Height;
        public float Height
        {
            get => _Height;
            set => Set(ref _Height, value);
        }

        private bool _IsSubFrame;
        public bool IsSubFrame
        {
            get => _IsSubFrame;
            set => Set(ref _IsSubFrame, value);
        }

        /// <summary>
        /// The explicit null matches the field's default. Nothing here creates a dictionary, so
        /// callers must assign one before indexing into Components.
        /// </summary>
        private FendeVio.Entities.ComponentDictionary _Components = null;
        public FendeVio.Entities.ComponentDictionary Components
        {
            get => _Components;
            set => Set(ref _Components, value);
        }

        private float _TransomHorizontalStopProfile;
        public float TransomHorizontalStopProfile
        {
            get => _TransomHorizontalStopProfile;
            set => Set(ref _TransomHorizontalStopProfile, value);
        }

        private float _TransomVerticalStopProfile;
        public float TransomVerticalStopProfile
        {
            get => _TransomVerticalStopProfile;
            set => Set(ref _TransomVerticalStopProfile, value);
        }

        /// <summary>
        /// StopPositions is a short, so an int must be cast to assign it and values above 32767 do
        /// not fit.
        /// </summary>
        private short _StopPositions;
        public short StopPositions
        {
            get => _StopPositions;
            set => Set(ref _StopPositions, value);
        }

        private float _HeadProfile;
        public float HeadProfile
        {
            get => _HeadProfile;
            set => Set(ref _HeadProfile, value);
        }

        private float _LeftJambProfile;
        public float LeftJambProfile
        {
            get => _LeftJambProfile;
            set => Set(ref _LeftJambProfile, value);
        }

        private float _RightJambProfile;
        public float RightJambProfile
        {
            get => _RightJambProfile;
            set => Set(ref _RightJambProfile, value);
        }

        /// <summary>
        /// The two TransomAddTo values are only stored. No daylight size is computed from them in
        /// this class.
        /// </summary>
        private float _TransomAddToVerticalDaylight;
        public float TransomAddToVerticalDaylight
        {
            get => _TransomAddToVerticalDaylight;
            set => Set(ref _TransomAddToVerticalDaylight, value);
        }

        private float _TransomAddToHorizontalDaylight;
        public float TransomAddToHorizontalDaylight
        {
            get => _TransomAddToHorizontalDaylight;
            set => Set(ref _TransomAddToHorizontalDaylight, value);
        }

        /// <summary>
        /// SideliteFillerHandling holds its type's default value until it is set.
        /// </summary>
        private FendeVio.Entities.SideliteFillerHandling _SideliteFillerHandling;
        public FendeVio.Entities.SideliteFillerHandling SideliteFillerHandling
        {
            get => _SideliteFillerHandling;
            set => Set(ref _SideliteFillerHandling, value);
        }

        /// <summary>
        /// Head, left jamb, right jamb and threshold each have a detail label here and a matching
        /// detail file path further down. The two members of each pair are set separately and never
        /// checked against each other.
        /// </summary>
        private string _HeadDetailLabel;
        public string HeadDetailLabel
        {
            get => _HeadDetailLabel;
            set => Set(ref _HeadDetailLabel, value);
        }

        private string _LeftJambDetailLabel;
        public string LeftJambDetailLabel
        {
            get => _LeftJambDetailLabel;
            set => Set(ref _LeftJambDetailLabel, value);
        }

        private string _RightJambDetailLabel;
        public string RightJambDetailLabel
        {
            get => _RightJambDetailLabel;
            set => Set(ref _RightJambDetailLabel, value);
        }

        private string _ThresholdDetailLabel;
        public string ThresholdDetailLabel
        {
            get => _ThresholdDetailLabel;
            set => Set(ref _ThresholdDetailLabel, value);
        }

        /// <summary>
        /// TransomHeaderProfile is a double while every other profile here is a float, so
        /// arithmetic that mixes them produces a double.
        /// </summary>
        private double _TransomHeaderProfile;
        public double TransomHeaderProfile
        {
            get => _TransomHeaderProfile;
            set => Set(ref _TransomHeaderProfile, value);
        }

        /// <summary>
        /// HasTransomHeader is not derived from TransomHeaderProfile, and either one can change
        /// without the other.
        /// </summary>
        private bool _HasTransomHeader;
        public bool HasTransomHeader
        {
            get => _HasTransomHeader;
            set => Set(ref _HasTransomHeader, value);
        }

        private string _HeadDetailFilePath;
        public string HeadDetailFilePath
        {
            get => _HeadDetailFilePath;
            set => Set(ref _HeadDetailFilePath, value);
        }

        private string _LeftJambDetailFilePath;
        public string LeftJambDetailFilePath
        {
            get => _LeftJambDetailFilePath;
            set => Set(ref _LeftJambDetailFilePath, value);
        }

        private string _RightJambDetailFilePath;
        public string RightJambDetailFilePath
        {
            get => _RightJambDetailFilePath;
            set => Set(ref _RightJambDetailFilePath, value);
        }

        private string _ThresholdDetailFilePath;
        public string ThresholdDetailFilePath
        {
            get => _ThresholdDetailFilePath;
            set => Set(ref _ThresholdDetailFilePath, value);
        }

        private string _Url;
        public string Url
        {
            get => _Url;
            set => Set(ref _Url, value);
        }

        private bool _IsFavorite;
        public bool IsFavorite
        {
            get => _IsFavorite;
            set => Set(ref _IsFavorite, value);
        }

        private string _Notes;
        public string Notes
        {
            get => _Notes;
            set => Set(ref _Notes, value);
        }

        /// <summary>
        /// LastModified is a non-nullable DateTime, so an unset frame reads DateTime.MinValue
        /// rather than null. DoorViewModel's LastModified is nullable instead.
        /// </summary>
        private DateTime _LastModified;
        public DateTime LastModified
        {
            get => _LastModified;
            set => Set(ref _LastModified, value);
        }

        /// <summary>
        /// DetailsDirectory is separate from the individual detail file paths. Nothing here
        /// combines them or checks one against the other.
        /// </summary>
        private string _DetailsDirectory;
        public string DetailsDirectory
        {
            get => _DetailsDirectory;
            set => Set(ref _DetailsDirectory, value);
        }
    }
}
