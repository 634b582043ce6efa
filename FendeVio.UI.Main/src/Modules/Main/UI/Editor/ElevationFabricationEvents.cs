using System.Collections.Generic;
using FendeVio.Models;
using Prism.Events;

namespace FendeVio.Core.Processing;

/// <summary>
/// The active elevation changed: its id and code, its framing system and its cached cut list
/// (null when the elevation has no cache entry, so "not cached" differs from "no cuts"). All but
/// the raked-cut allowance are null when no elevation is active.
/// </summary>
public class ActiveElevationFabricationChangedEventArgs
{
    public ActiveElevationFabricationChangedEventArgs(string elevationId, string elevationCode, FramingSystem framingSystem,
        IReadOnlyList<CutListItem> cutListItems, double lengthAddForRakedCuts)
    {
        ElevationId = elevationId;
        ElevationCode = elevationCode;
        FramingSystem = framingSystem;
        CutListItems = cutListItems;
        LengthAddForRakedCuts = lengthAddForRakedCuts;
    }

    public string ElevationId { get; }

    public string ElevationCode { get; }

    public FramingSystem FramingSystem { get; }

    public IReadOnlyList<CutListItem> CutListItems { get; }

    public double LengthAddForRakedCuts { get; }
}

public class ActiveElevationFabricationChangedEvent : PubSubEvent<ActiveElevationFabricationChangedEventArgs> { }

/// <summary>Asks the editor for the fabrication export of every elevation; it answers with the snapshot event.</summary>
public class ElevationFabricationExportAllRequestedEvent : PubSubEvent { }

/// <summary>
/// The processed cuts of every elevation ready for fabrication export, with a note for each
/// elevation left out or only partly processed. Empty when no job is open.
/// </summary>
public class ElevationFabricationExportAllSnapshot
{
    public string JobName { get; set; }

    public string VendorName { get; set; }

    public bool LengthsAreMillimetres { get; set; }

    /// <summary>The series every ready elevation shares, or null when they differ.</summary>
    public string Series { get; set; }

    public IReadOnlyList<CutListItem> ReadyCuts { get; set; } = new List<CutListItem>();

    public IReadOnlyList<string> UncachedElevations { get; set; } = new List<string>();
}

public class ElevationFabricationExportAllSnapshotEvent : PubSubEvent<ElevationFabricationExportAllSnapshot> { }
