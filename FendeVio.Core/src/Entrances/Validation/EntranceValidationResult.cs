using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Entrances.Geometry;

namespace FendeVio.Core.Entrances.Validation
{
    /// <summary>
    /// The full outcome of validating a door: every issue found, in one pass. Empty
    /// (<see cref="Valid"/>) when the combination is fully compatible.
    /// </summary>
    public class EntranceValidationResult
    {
        /// <summary>
        /// Shared instance with no issues, so it is orderable and has nothing to highlight; safe to
        /// share because the issue list is a fixed empty array.
        /// </summary>
        public static readonly EntranceValidationResult Valid =
            new EntranceValidationResult(Array.Empty<EntranceCompatibilityIssue>());

        /// <summary>
        /// The list is kept as passed, not copied, so a caller changing it later changes every
        /// answer this result gives.
        /// </summary>
        public EntranceValidationResult(IReadOnlyList<EntranceCompatibilityIssue> issues)
        {
            Issues = issues;
        }

        /// <summary>
        /// Each query below rescans this list on every call; an empty list makes the door orderable
        /// with no fields or parts flagged.
        /// </summary>
        public IReadOnlyList<EntranceCompatibilityIssue> Issues { get; }

        /// <summary>True when there is nothing blocking the order.</summary>
        public bool IsOrderable => !Issues.Any(i => i.BlocksOrder);

        /// <summary>True when there is at least one issue to surface, blocking or advisory.</summary>
        public bool HasIssues => Issues.Count > 0;

        /// <summary>Only the issues that block the order.</summary>
        public IEnumerable<EntranceCompatibilityIssue> BlockingIssues => Issues.Where(i => i.BlocksOrder);

        /// <summary>
        /// True when the named Frame field is part of any issue's field set.
        /// </summary>
        public bool IsFrameFieldInvalid(string propertyName) =>
            Issues.Any(i => i.FrameFields.Contains(propertyName));

        /// <summary>Same, for the Leaf fields.</summary>
        public bool IsLeafFieldInvalid(string propertyName) =>
            Issues.Any(i => i.LeafFields.Contains(propertyName));

        /// <summary>
        /// The geometry parts implicated by any issue, each listed once.
        /// </summary>
        public IReadOnlyList<EntrancePartKind> HighlightedParts =>
            Issues.SelectMany(i => i.Parts).Distinct().ToList();
    }
}
