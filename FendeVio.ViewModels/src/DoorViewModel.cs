/*
 * Holds one door's editable values as bindable properties on ValidatableViewModel, in the same
 * shape as DoorFrameViewModel. Each property has a private backing field, and its setter calls the
 * base class's Set helper. There is no constructor, method or derived value, so deductions, gaps,
 * profiles, detail labels and detail file paths are stored as assigned and never recomputed from
 * one another.
 */
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.ViewModels
{
	public class DoorViewModel : ValidatableViewModel
	{
		private int _Id;
		/// <summary>
		/// Id, ElevationId and JobId are independent ints, and any of them reads 0 until assigned.
		/// </summary>
		public int Id { get => _Id; set => Set(ref _Id, value); }

		private int _ElevationId;
		public int ElevationId { get => _ElevationId; set => Set(ref _ElevationId, value); }

		private int _JobId;
		public int JobId { get => _JobId; set => Set(ref _JobId, value); }

		private bool _IsFavorite;
		public bool IsFavorite { get => _IsFavorite; set => Set(ref _IsFavorite, value); }

		private string _Description;
		public string Description { get => _Description; set => Set(ref _Description, value); }

		private string _Hinge;
		public string Hinge { get => _Hinge; set => Set(ref _Hinge, value); }

		private string _Swing;
		public string Swing { get => _Swing; set => Set(ref _Swing, value); }

		private float _Height;
		public float Height { get => _Height; set => Set(ref _Height, value); }

		private float _Width;
		public float Width { get => _Width; set => Set(ref _Width, value); }

		private int _Panel;
		public int Panel { get => _Panel; set => Set(ref _Panel, value); }

		/// <summary>
		/// WidthDeduct and HeightDeduct are only stored. No adjusted width or height is computed
		/// here, so applying them is up to whatever reads this object.
		/// </summary>
		private float _WidthDeduct;
		public float WidthDeduct { get => _WidthDeduct; set => Set(ref _WidthDeduct, value); }

		private float _HeightDeduct;
		public float HeightDeduct { get => _HeightDeduct; set => Set(ref _HeightDeduct, value); }

		/// <summary>
		/// BottomDoorGap and the two AddToDaylight values are plain floats with no range check.
		/// </summary>
		private float _BottomDoorGap;
		public float BottomDoorGap { get => _BottomDoorGap; set => Set(ref _BottomDoorGap, value); }

		private float _HorizontalAddToDaylight;
		public float HorizontalAddToDaylight { get => _HorizontalAddToDaylight; set => Set(ref _HorizontalAddToDaylight, value); }

		private float _VerticalAddToDaylight;
		public float VerticalAddToDaylight { get => _VerticalAddToDaylight; set => Set(ref _VerticalAddToDaylight, value); }

		/// <summary>
		/// The glass stop, stile and rail profiles are not validated, so negative or zero values
		/// are kept as given.
		/// </summary>
		private float _GlassStopProfile;
		public float GlassStopProfile { get => _GlassStopProfile; set => Set(ref _GlassStopProfile, value); }

		private float _StileProfile;
		public float StileProfile { get => _StileProfile; set => Set(ref _StileProfile, value); }

		/// <summary>
		/// Each rail and the stile have a detail label, with a matching detail file path further
		/// down. The pair is never checked for consistency.
		/// </summary>
		private string _StileDetailLabel;
		public string StileDetailLabel { get => _StileDetailLabel; set => Set(ref _StileDetailLabel, value); }

		private float _TopRailProfile;
		public float TopRailProfile { get => _TopRailProfile; set => Set(ref _TopRailProfile, value); }

		private string _TopRailDetailLabel;
		public string TopRailDetailLabel { get => _TopRailDetailLabel; set => Set(ref _TopRailDetailLabel, value); }

		private float _MidRailProfile;
		public float MidRailProfile { get => _MidRailProfile; set => Set(ref _MidRailProfile, value); }

		/// <summary>
		/// MidRailCenterline is stored apart from MidRailProfile, and setting one does not adjust
		/// the other.
		/// </summary>
		private float _MidRailCenterline;
		public float MidRailCenterline { get => _MidRailCenterline; set => Set(ref _MidRailCenterline, value); }

		private string _MidRailDetailLabel;
		public string MidRailDetailLabel { get => _MidRailDetailLabel; set => Set(ref _MidRailDetailLabel, value); }

		private float _BottomRailProfile;
		public float BottomRailProfile { get => _BottomRailProfile; set => Set(ref _BottomRailProfile, value); }

		private string _BottomRailDetailLabel;
		public string BottomRailDetailLabel { get => _BottomRailDetailLabel; set => Set(ref _BottomRailDetailLabel, value); }

		private string _PivotType;
		public string PivotType { get => _PivotType; set => Set(ref _PivotType, value); }

		private string _StileType;
		public string StileType { get => _StileType; set => Set(ref _StileType, value); }

		private string _ClosureType;
		public string ClosureType { get => _ClosureType; set => Set(ref _ClosureType, value); }

		private string _Notes;
		public string Notes { get => _Notes; set => Set(ref _Notes, value); }

		private string _TopRailDetailFilePath;
		public string TopRailDetailFilePath { get => _TopRailDetailFilePath; set => Set(ref _TopRailDetailFilePath, value); }

		private string _MidRailDetailFilePath;
		public string MidRailDetailFilePath { get => _MidRailDetailFilePath; set => Set(ref _MidRailDetailFilePath, value); }

		private string _BottomRailDetailFilePath;
		public string BottomRailDetailFilePath { get => _BottomRailDetailFilePath; set => Set(ref _BottomRailDetailFilePath, value); }

		private string _StileDetailFilePath;
		public string StileDetailFilePath { get => _StileDetailFilePath; set => Set(ref _StileDetailFilePath, value); }

		/// <summary>
		/// The pair-center detail has a file path and a label but no profile value in this class.
		/// </summary>
		private string _PairCenterDetailFilePath;
		public string PairCenterDetailFilePath { get => _PairCenterDetailFilePath; set => Set(ref _PairCenterDetailFilePath, value); }

		private string _PairCenterDetailLabel;
		public string PairCenterDetailLabel { get => _PairCenterDetailLabel; set => Set(ref _PairCenterDetailLabel, value); }

		private string _Url;
		public string Url { get => _Url; set => Set(ref _Url, value); }

		/// <summary>
		/// LastModified is nullable here, so an unset door reads null rather than DateTime.MinValue
		/// as DoorFrameViewModel does.
		/// </summary>
		private System.DateTime? _LastModified;
		public System.DateTime? LastModified { get => _LastModified; set => Set(ref _LastModified, value); }

		/// <summary>
		/// OriginalDoorId is kept apart from Id. Nothing here copies one into the other or compares
		/// them.
		/// </summary>
		private int _OriginalDoorId;
		public int OriginalDoorId { get => _OriginalDoorId; set => Set(ref _OriginalDoorId, value); }

		/// <summary>
		/// Components has no initializer and stays null until assigned.
		/// </summary>
		private FendeVio.Entities.ComponentDictionary _Components;
		public FendeVio.Entities.ComponentDictionary Components { get => _Components; set => Set(ref _Components, value); }

		/// <summary>
		/// IsMaster is a plain flag. This class holds no reference to other doors, so setting it
		/// here does not clear it anywhere else.
		/// </summary>
		private bool _IsMaster;
		public bool IsMaster { get => _IsMaster; set => Set(ref _IsMaster, value); }

		private string _DetailsDirectory;
		public string DetailsDirectory { get => _DetailsDirectory; set => Set(ref _DetailsDirectory, value); }
	}
}
