/*
 * Plain data classes that make up one catalog change set for undo and redo; none of them hold
 * logic. The vendor and each finish are stored as patches, a list of path-level operations with
 * old and new values. Parts, entrances, door frames and door leaves are stored as snapshots
 * instead. Every list on the change set and on each patch starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Models;

/// <summary>
/// Payload for catalog-change-set undo/redo entries.
/// </summary>
public class CatalogChangeSetData
{
    public string VendorId { get; set; }
    public string VendorName { get; set; }

    /// <summary>
    /// A plain bool, so unlike IsSilentUpdate it cannot mark the kind as "not recorded"; it reads
    /// false when never set.
    /// </summary>
    public bool IsMajorUpdate { get; set; }

    /// <summary>
    /// Explicit per-edit kind; null when not recorded.
    /// </summary>
    public bool? IsSilentUpdate { get; set; }

    /// <summary>
    /// Human-readable summary of the whole catalog change set.
    /// </summary>
    public string Summary { get; set; }

    public VendorPatchData Vendor { get; set; }
    /// <summary>
    /// The initializers only cover a freshly constructed instance; a serializer or caller can still
    /// assign null to any of these lists.
    /// </summary>
    public List<PartChangeData> Parts { get; set; } = new();
    public List<FinishPatchData> Finishes { get; set; } = new();
    public List<EntranceChangeData> Entrances { get; set; } = new();
    public List<DoorFrameChangeData> DoorFrames { get; set; } = new();
    public List<DoorLeafChangeData> DoorLeaves { get; set; } = new();

    /// <summary>
    /// When the change set was created.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}

public class VendorPatchData
{
    public string Id { get; set; }
    public string FriendlyName { get; set; }
    public OpType Op { get; set; }
    public List<PatchOpData> Ops { get; set; } = new();
}

/// <summary>
/// A part change carries only the new snapshot, while entrance, frame and leaf changes pair Old
/// with New.
/// </summary>
public class PartChangeData
{
    public PartData New { get; set; }
}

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
    /// OldValue and Value are typed object, so what they hold depends on the property that Path
    /// names; nothing here checks their types.
    /// </summary>
    public object OldValue { get; set; }
    public object Value { get; set; }

    /// <summary>
    /// When true, apply must not compare the <see cref="OldValue"/> against the current value before applying;
    /// the value is applied unconditionally.
    /// </summary>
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
    /// <summary>
    /// Door frame snapshots carry a DatasetId, which the entrance and door leaf snapshots do not.
    /// </summary>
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
