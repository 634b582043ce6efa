/*
 * Plain data shapes that carry one catalog change set: a header with vendor fields, flags, a
 * summary and a creation time, plus one list per kind of change. The kinds use three shapes: parts
 * carry only a New snapshot, the vendor and finishes carry an OpType plus a list of path-level
 * PatchOpData operations, and entrances, door frames and door leaves carry Old and New snapshots.
 * No method here reads or checks the data.
 */
namespace FendeVio.Models;

/// <summary>
/// Data passed to insert a change set
/// </summary>
public class CatalogChangeSetData
{
	public string VendorId { get; set; }
	public string VendorName { get; set; } = null;
	public bool IsMajorUpdate { get; set; }
	/// <summary>
	/// Nullable, so this can hold null as well as true or false.
	/// </summary>
	public bool? IsSilentUpdate { get; set; } = null;
	public string Summary { get; set; } = null;

	/// <summary>
	/// Null by default; the change set may carry no vendor patch.
	/// </summary>
	public VendorPatchData Vendor { get; set; } = null;

	public DateTime CreatedAt { get; set; }

	/// <summary>
	/// Each list starts empty rather than null, so callers can add items without a null check.
	/// </summary>
	public List<PartChangeData> Parts { get; set; } = new();
	public List<FinishPatchData> Finishes { get; set; } = new();
	public List<EntranceChangeData> Entrances { get; set; } = new();
	public List<DoorFrameChangeData> DoorFrames { get; set; } = new();
	public List<DoorLeafChangeData> DoorLeaves { get; set; } = new();
}

public class VendorPatchData
{
	public string Id { get; set; }
	public string FriendlyName { get; set; }
	public OpType Op { get; set; }
	/// <summary>
	/// Starts empty; each entry is one path-level change.
	/// </summary>
	public List<PatchOpData> Ops { get; set; } = new();
}

public class PartChangeData
{
	public PartData New { get; set; }
}

/// <summary>
/// A part's identifying info as it appears in a change set, not a full part.
/// </summary>
public class PartData
{
	public string VendorId { get; set; }
	public string DisplayPartNumber { get; set; }
	public string Description { get; set; }
}

public class FinishPatchData
{
	public string FinishId { get; set; }
	public string FriendlyName { get; set; }
	public OpType Op { get; set; }
	public List<PatchOpData> Ops { get; set; } = new();
}

public class EntranceChangeData
{
	public EntranceData Old { get; set; }
	public EntranceData New { get; set; }
}

public class EntranceData
{
	public string Id { get; set; }
	public string VendorId { get; set; }
	public string Description { get; set; }
}

public class PatchOpData
{
	public string Path { get; set; }
	/// <summary>
	/// Typed as object so a value of any type can sit at a path.
	/// </summary>
	public object OldValue { get; set; }
	public object Value { get; set; }
	public bool Force { get; set; }
}

public class DoorFrameChangeData
{
	public DoorFrameData Old { get; set; }
	public DoorFrameData New { get; set; }
}

public class DoorFrameData
{
	public string Id { get; set; }
	public string DatasetId { get; set; }
	public string VendorId { get; set; }
	public string Description { get; set; }
	public double Width { get; set; }
	public double Height { get; set; }
	public string Notes { get; set; }
}

public class DoorLeafChangeData
{
	public DoorLeafData Old { get; set; }
	public DoorLeafData New { get; set; }
}

public class DoorLeafData
{
	public string Id { get; set; }
	public string VendorId { get; set; }
	public string Description { get; set; }
	public double OpeningWidth { get; set; }
	public double OpeningHeight { get; set; }
	public string Notes { get; set; }
}
