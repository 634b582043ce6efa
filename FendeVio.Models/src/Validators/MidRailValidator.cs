/*
 * Checks a door leaf's mid rails and returns a list of errors with rail indexes instead of
 * throwing. Each rail becomes a vertical band of its height plus or minus half its profile, and
 * that band is checked against the glass span from MidRailLayout. Then rails are compared in pairs
 * for equal heights, and the bands, sorted by their low edge, are checked for overlap with the
 * previous one. A leaf with no rails, with rails turned off, or with equally spaced rails yields
 * no errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models.Validators
{
    /// <summary>
    /// A single validation problem found with a door leaf's mid rails.
    /// </summary>
    public class MidRailValidationError
    {
        public MidRailValidationError(int index, string message)
        {
            Index = index;
            Message = message;
        }

        /// <summary>
        /// Index into <see cref="DoorLeaf.MidRails"/>.
        /// </summary>
        public int Index { get; }

        public string Message { get; }
    }

    /// <summary>
    /// Validates the mid rails of a door leaf.
    /// </summary>
    public static class MidRailValidator
    {
        /// <summary>Tolerance, in the leaf's own units, for rounding in floating point comparisons.</summary>
        private const double Epsilon = 1e-5;

        public static IReadOnlyList<MidRailValidationError> Validate(DoorLeaf doorLeaf)
        {
            List<MidRailValidationError> errors = new List<MidRailValidationError>();
            List<MidRail> midRails = doorLeaf?.MidRails;
            if (midRails == null || midRails.Count == 0)
            {
                return errors;
            }

            if (doorLeaf != null && !doorLeaf.UsesRails)
            {
                return errors;
            }

            if (doorLeaf.EquallySpacedMidRails)
            {
                return errors;
            }

            MidRailLayout.GetGlassSpan(doorLeaf, out double bottom, out double top);
            bool spanKnown = top - bottom > Epsilon;

            List<(int Index, double Low, double High)> intervals = new List<(int Index, double Low, double High)>();

            for (int i = 0; i < midRails.Count; i++)
            {
                MidRail midRail = midRails[i];
                // The rail's own assembly profile is used when one is found; otherwise the leaf's
                // default profile applies.
                double profile = doorLeaf.GetMidRailAssembly(midRail)?.Profile ?? doorLeaf.DefaultProfile;

                if (midRail.Height <= 0)
                {
                    errors.Add(new MidRailValidationError(i, "Midrail height must be greater than zero."));
                    // Rails at zero or below are left out of the band list, so they never take
                    // part in the overlap check.
                    continue;
                }

                // For example, a rail at height 40 with profile 4 covers 38 to 42.
                double low = midRail.Height - profile / 2;
                double high = midRail.Height + profile / 2;

                // When the glass span is empty, the bottom and top rail checks are skipped;
                // otherwise a rail reports at most one of the two.
                if (spanKnown)
                {
                    if (low < bottom - Epsilon)
                    {
                        errors.Add(new MidRailValidationError(i, "Midrail overlaps the bottom rail. Raise its height."));
                    }
                    else if (high > top + Epsilon)
                    {
                        errors.Add(new MidRailValidationError(i, "Midrail overlaps the top rail. Lower its height."));
                    }
                }

                intervals.Add((i, low, high));
            }

            // No two mid rails can share a height.
            for (int a = 0; a < midRails.Count; a++)
            {
                for (int b = a + 1; b < midRails.Count; b++)
                {
                    // Each matching pair reports the later index, so three rails at one height, at
                    // indexes 0, 1 and 2, give errors for 1, 2 and 2.
                    if (Math.Abs(midRails[a].Height - midRails[b].Height) <= Epsilon && midRails[a].Height > 0)
                    {
                        errors.Add(new MidRailValidationError(b, "Two midrails cannot be at the same height."));
                    }
                }
            }

            // And no two rails may overlap - each rail needs its profile clear of the rail above and
            // below it.
            List<(int Index, double Low, double High)> ordered = intervals.OrderBy(i => i.Low).ToList();
            for (int i = 1; i < ordered.Count; i++)
            {
                // Continuing the example, a rail at 43 with profile 4 covers 41 to 45; 41 is below
                // 42, so that rail is reported as overlapping.
                if (ordered[i].Low < ordered[i - 1].High - Epsilon)
                {
                    errors.Add(new MidRailValidationError(ordered[i].Index, "Midrails overlap each other. Increase the gap between them."));
                }
            }

            return errors;
        }
    }
}
