/*
 * Sorts cover page attribute view models so that anchors passed to the constructor come first, in
 * that order, and unlisted anchors follow alphabetically, ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.UI.Main.UI.CoverPage
{
    public class AnchorOrderThenByAlphabeticalOrderComparer : IComparer
    {
        readonly Dictionary<string, int> _anchorOrder;
        public AnchorOrderThenByAlphabeticalOrderComparer(IEnumerable<string> orderedAnchors)
        {
            // Maps each anchor to its position, ignoring case; anchors that repeat under that
            // comparison make ToDictionary throw.
            _anchorOrder = orderedAnchors
                .Select((anchor, index) => new { anchor, index })
                .ToDictionary(x => x.anchor, x => x.index, StringComparer.OrdinalIgnoreCase);
        }

        public int Compare(object? x, object? y)
        {
            // Nulls and other types compare as equal.
            if (x is not CoverPageAttributeViewModel a || y is not CoverPageAttributeViewModel b)
                return 0;

            string aAnchor = a.BaseAnchor ?? string.Empty;
            string bAnchor = b.BaseAnchor ?? string.Empty;

            // With ["Title","Author"], "author" gets 1 and "title" 0, so Title sorts first, and an
            // unlisted "Zeta" sorts after both.
            bool aHas = _anchorOrder.TryGetValue(aAnchor, out int aIndex);
            bool bHas = _anchorOrder.TryGetValue(bAnchor, out int bIndex);

            // Both have explicit ordering
            if (aHas && bHas)
                return aIndex.CompareTo(bIndex);

            // Only one has ordering → it comes first
            if (aHas) return -1;
            if (bHas) return 1;

            // Neither has ordering → alphabetical fallback
            return string.Compare(aAnchor, bAnchor, StringComparison.OrdinalIgnoreCase);
        }
    }
}
