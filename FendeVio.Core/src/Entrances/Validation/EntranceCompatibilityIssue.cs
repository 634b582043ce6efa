using System;
using System.Collections.Generic;
using FendeVio.Core.Entrances.Geometry;

namespace FendeVio.Core.Entrances.Validation;

/// <summary>
/// One compatibility problem between a frame and a leaf — the same door one of them is designed for versus
/// the door the other is designed for.
/// </summary>
public class EntranceCompatibilityIssue
{
    /// <summary>
    /// Null field and part lists become empty arrays so consumers never null-check them.
    /// </summary>
    public EntranceCompatibilityIssue(
        string code,
        string message,
        EntranceIssueSeverity severity,
        bool blocksOrder,
        IReadOnlyList<string> frameFields = null,
        IReadOnlyList<string> leafFields = null,
        IReadOnlyList<EntrancePartKind> parts = null)
    {
        Code = code;
        Message = message;
        Severity = severity;
        BlocksOrder = blocksOrder;
        FrameFields = frameFields ?? Array.Empty<string>();
        LeafFields = leafFields ?? Array.Empty<string>();
        Parts = parts ?? Array.Empty<EntrancePartKind>();
    }

    /// <summary>Stable id, e.g. <c>"ENTRANCE-COMPAT-01"</c>.</summary>
    public string Code { get; }

    /// <summary>User-facing text phrased around the mismatch.</summary>
    public string Message { get; }

    /// <summary>
    /// Severity and BlocksOrder are set independently; a missing leaf is a Warning that does not
    /// block the order.
    /// </summary>
    public EntranceIssueSeverity Severity { get; }

    public bool BlocksOrder { get; }

    /// <summary>The frame fields the user can change to resolve it. Empty when fixing it means changing the leaf.</summary>
    public IReadOnlyList<string> FrameFields { get; }

    /// <summary>The leaf fields the user can change to resolve it. Empty when fixing it means changing the frame.</summary>
    public IReadOnlyList<string> LeafFields { get; }

    /// <summary>The drawn parts the issue concerns.</summary>
    public IReadOnlyList<EntrancePartKind> Parts { get; }
}
