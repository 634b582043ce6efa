/*
 * Wraps a DoorLeaf model as one editable grid row. Most properties read and write straight through
 * to the model, and the editable setters raise change notifications and run per-property
 * validation from the base class. Enum fields are also exposed as string "Name" properties that
 * parse text back into the enum. Derived display values (pair flag, handing acronym, active-leaf
 * description) are refreshed when Hand, ActiveLeaf or HandingConvention change, and the left and
 * right leaf widths are kept summing to the opening width.
 */
using Prism.Mvvm;
using System;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.DoorLeaves;

/// <summary>
/// Adapter wrapping a <see cref="DoorLeaf"/> model with properties that map to DataGrid columns.
/// </summary>
public class DoorLeafPickerRow : ValidatableBindableBase
{
	/// <summary>
	/// IsPairDoorLeaf is a stored field rather than a computed one, so it is seeded here and must
	/// be reset by every setter that changes Hand.
	/// </summary>
	public DoorLeafPickerRow (DoorLeaf row)
	{
		Model = row;
		IsPairDoorLeaf = Model.Hand == Hand.Pair;
	}

	/// <summary>
	/// A row counts as predefined when its model has no dataset id.
	/// </summary>
	public bool IsPredefined => Model.DatasetId == null;

	private bool _isPinned;

	public bool IsPinned
	{
		get => _isPinned;
		set
		{
			_isPinned = value;
			RaisePropertyChanged (nameof (IsPinned));
			ValidateProperty (nameof (IsPinned), value);
		}
	}

	public string? Id => Model.Id?.ToString ();

	public DoorLeaf Model { get; }

	public string? Description
	{
		get => Model.Description;
		set
		{
			Model.Description = value;
			RaisePropertyChanged (nameof (Description));
			ValidateProperty (nameof (Description), value);
		}
	}

	public double OpeningWidth
	{
		get => Model.OpeningWidth;
		set
		{
			Model.OpeningWidth = value;
			RaisePropertyChanged (nameof (OpeningWidth));
			ValidateProperty (nameof (OpeningWidth), value);
		}
	}

	public double OpeningHeight
	{
		get => Model.OpeningHeight;
		set
		{
			Model.OpeningHeight = value;
			RaisePropertyChanged (nameof (OpeningHeight));
			ValidateProperty (nameof (OpeningHeight), value);
		}
	}

	/// <summary>
	/// These enum setters write through without raising notifications or validating; the matching
	/// string Name properties below do both.
	/// </summary>
	public DoorLeafType LeafType
	{
		get => Model.LeafType;
		set => Model.LeafType = value;
	}

	public DoorStile DoorStile
	{
		get => Model.DoorStile;
		set => Model.DoorStile = value;
	}

	/// <summary>
	/// Besides updating the pair flag, this refreshes the two displays that depend on Hand.
	/// </summary>
	public Hand Hand
	{
		get => Model.Hand;
		set
		{
			Model.Hand = value;
			IsPairDoorLeaf = value == Hand.Pair;
			RaisePropertyChanged (nameof (HandingAcronym));
			RaisePropertyChanged (nameof (ActiveLeafDescription));
		}
	}

	public Swing Swing
	{
		get => Model.Swing;
		set => Model.Swing = value;
	}

	public ActiveLeaf ActiveLeaf
	{
		get => Model.ActiveLeaf;
		set
		{
			Model.ActiveLeaf = value;
			RaisePropertyChanged (nameof (ActiveLeaf));
			RaisePropertyChanged (nameof (HandingAcronym));
			RaisePropertyChanged (nameof (ActiveLeafDescription));
		}
	}

	private HandingConvention _handingConvention;

	/// <summary>
	/// The convention is held only on this row, not on the model; SetProperty returns true only
	/// when the value changed, so the acronym is re-announced only then.
	/// </summary>
	public HandingConvention HandingConvention
	{
		get => _handingConvention;
		set
		{
			if (SetProperty (ref _handingConvention, value))
				RaisePropertyChanged (nameof (HandingAcronym));
		}
	}

	/// <summary>
	/// Recomputed on each read from the row's convention and the model's hand, swing and active
	/// leaf.
	/// </summary>
	public string HandingAcronym => DoorHanding.GetAcronym (HandingConvention, Model.Hand, Model.Swing, Model.ActiveLeaf);

	/// <summary>
	/// Empty unless the leaf is a pair with an active leaf chosen; for example a single-hand leaf
	/// always shows an empty string.
	/// </summary>
	public string ActiveLeafDescription => Model.Hand == Hand.Pair && Model.ActiveLeaf != ActiveLeaf.None ? Model.ActiveLeaf.GetDescription () : string.Empty;

	public Pivot Hinge
	{
		get => Model.Hinge;
		set => Model.Hinge = value;
	}

	public ClosureType ClosureType
	{
		get => Model.ClosureType;
		set => Model.ClosureType = value;
	}

	public PanicType PanicType
	{
		get => Model.PanicType;
		set => Model.PanicType = value;
	}

	public double DefaultProfile
	{
		get => Model.DefaultProfile;
		set
		{
			// Returns early on an exactly equal value, so no notification or validation runs.
			if (Model.DefaultProfile == value)
				return;

			Model.DefaultProfile = value;
			RaisePropertyChanged (nameof (DefaultProfile));
			ValidateProperty (nameof (DefaultProfile), value);
		}
	}

	public string LeafTypeName
	{
		get => Model.LeafType.ToString ();
		set
		{
			// Enum.Parse is case-sensitive and throws on a null string or a name that is not in
			// the enum, before any notification is raised.
			Model.LeafType = (DoorLeafType)Enum.Parse (typeof (DoorLeafType), value);
			RaisePropertyChanged (nameof (LeafTypeName));
			ValidateProperty (nameof (LeafTypeName), value);
		}
	}

	public string DoorStileName
	{
		get => Model.DoorStile.ToString ();
		set
		{
			Model.DoorStile = (DoorStile)Enum.Parse (typeof (DoorStile), value);
			RaisePropertyChanged (nameof (DoorStileName));
			ValidateProperty (nameof (DoorStileName), value);
		}
	}

	public string HandName
	{
		get => Model.Hand.ToString ();
		set
		{
			Model.Hand = (Hand)Enum.Parse (typeof (Hand), value);
			// Mirrors the Hand setter, then also announces HandName and validates it.
			IsPairDoorLeaf = Model.Hand == Hand.Pair;
			RaisePropertyChanged (nameof (HandName));
			RaisePropertyChanged (nameof (HandingAcronym));
			RaisePropertyChanged (nameof (ActiveLeafDescription));
			ValidateProperty (nameof (HandName), value);
		}
	}

	public string SwingName
	{
		get => Model.Swing.ToString ();
		set
		{
			Model.Swing = (Swing)Enum.Parse (typeof (Swing), value);
			RaisePropertyChanged (nameof (SwingName));
			ValidateProperty (nameof (SwingName), value);
		}
	}

	public string HingeName
	{
		get => Model.Hinge.ToString ();
		set
		{
			Model.Hinge = (Pivot)Enum.Parse (typeof (Pivot), value);
			RaisePropertyChanged (nameof (HingeName));
			ValidateProperty (nameof (HingeName), value);
		}
	}

	public string ClosureTypeName
	{
		get => Model.ClosureType.ToString ();
		set
		{
			Model.ClosureType = (ClosureType)Enum.Parse (typeof (ClosureType), value);
			RaisePropertyChanged (nameof (ClosureTypeName));
			ValidateProperty (nameof (ClosureTypeName), value);
		}
	}

	public string? Url
	{
		get => Model.Url;
		set
		{
			Model.Url = value;
			RaisePropertyChanged (nameof (Url));
			ValidateProperty (nameof (Url), value);
		}
	}

	public string? Notes
	{
		get => Model.Notes;
		set
		{
			Model.Notes = value;
			RaisePropertyChanged (nameof (Notes));
			ValidateProperty (nameof (Notes), value);
		}
	}

	public double ThresholdHeight
	{
		get => Model.ThresholdHeight;
		set
		{
			Model.ThresholdHeight = value;
			RaisePropertyChanged (nameof (ThresholdHeight));
			ValidateProperty (nameof (ThresholdHeight), value);
		}
	}

	public double DefaultGlassBite
	{
		get => Model.DefaultGlassBite;
		set
		{
			Model.DefaultGlassBite = value;
			RaisePropertyChanged (nameof (DefaultGlassBite));
			ValidateProperty (nameof (DefaultGlassBite), value);
		}
	}

	public bool HasMidRail => Model.HasMidRail;

	/// <summary>
	/// Reports zero when the model has no mid-rail list.
	/// </summary>
	public int MidRailCount => Model.MidRails?.Count ?? 0;

	public bool IsShowroomDoors
	{
		get => Model.IsShowroomDoors;
		set
		{
			Model.IsShowroomDoors = value;
			RaisePropertyChanged (nameof (IsShowroomDoors));
			ValidateProperty (nameof (IsShowroomDoors), value);
		}
	}

	/// <summary>
	/// Guards the mutual update between LeftLeafWidth and RightLeafWidth so that each setter
	/// triggers the other at most once.
	/// </summary>
	private bool _lockLeafWidth;

	public double LeftLeafWidth
	{
		get => Model.LeftLeafWidth;
		set
		{
			Model.LeftLeafWidth = value;
			RaisePropertyChanged (nameof (LeftLeafWidth));
			ValidateProperty (nameof (LeftLeafWidth), value);

			// Example: OpeningWidth 1000, set Left to 400. The flag is clear and 1000 > 400, so
			// the flag is set and Right becomes 600; inside Right's setter the flag is already
			// set, so it is only cleared and nothing recurses. If Left is not below OpeningWidth,
			// Right is left unchanged.
			if (!_lockLeafWidth && OpeningWidth > LeftLeafWidth)
			{
				_lockLeafWidth = true;
				RightLeafWidth = OpeningWidth - LeftLeafWidth;
			}
			else if (_lockLeafWidth)
			{
				_lockLeafWidth = false;
			}
		}
	}

	public double RightLeafWidth
	{
		get => Model.RightLeafWidth;
		set
		{
			Model.RightLeafWidth = value;
			RaisePropertyChanged (nameof (RightLeafWidth));
			ValidateProperty (nameof (RightLeafWidth), value);

			// Mirror of the LeftLeafWidth logic, with the two sides swapped.
			if (!_lockLeafWidth && OpeningWidth > RightLeafWidth)
			{
				_lockLeafWidth = true;
				LeftLeafWidth = OpeningWidth - RightLeafWidth;
			}
			else if (_lockLeafWidth)
			{
				_lockLeafWidth = false;
			}
		}
	}

	private bool _isPairDoorLeaf;

	public bool IsPairDoorLeaf
	{
		get => _isPairDoorLeaf;
		set => SetProperty (ref _isPairDoorLeaf, value);
	}

	public DateTime? LastModified => Model.LastModified;

	/// <summary>
	/// A null timestamp stays null.
	/// </summary>
	public DateTime? LastModifiedLocal => Model.LastModified?.ToLocalTime ();

	private string? _partNumbersSearchText;

	/// <summary>
	/// Built on first read by joining the model's referenced part numbers with newlines, then
	/// cached for the life of the row.
	/// </summary>
	public string PartNumbersSearchText => _partNumbersSearchText ??= string.Join ("\n", Model.GetReferencedPartNumbers ());
}
