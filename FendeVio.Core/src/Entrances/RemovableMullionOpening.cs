using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Entrances;

/// <summary>
/// Opening-width arithmetic for a double door whose frame carries a removable mullion.
/// </summary>
public static class RemovableMullionOpening
{
    /// <summary>
    /// The plastic width of the frame's mullion assembly, which the removable mullion takes out of the opening.
    /// <para>
    /// Zero for every single door, every double without a removable mullion, and a frame whose mullion
    /// assembly has no plastic width.
    /// </para>
    /// </summary>
    /// <param name="frame">The frame that carries the mullion assembly.</param>
    public static double WidthContribution(DoorFrame frame)
    {
        // Only a double door with a removable mullion contributes width; everything else yields
        // zero.
        if (frame.Hand != Hand.Pair || !frame.HasRemovableMullion)
            return 0d;

        // The frame's RemovableMullion assembly is the mullion. Its Profile is the mullion's plastic width.
        var mullion = frame.Assemblies?.Find(a => a.Type == AssemblyType.RemovableMullion);

        // A missing assembly list, no mullion assembly or a null profile all count as zero.
        var plastic = mullion?.Profile ?? 0d;

        // Without a plastic width there is nothing to preserve.
        return plastic > 0d ? plastic : 0d;
    }

    /// <summary>
    /// Step the opening width of the frame and, when given, its leaf by <paramref name="delta"/>.
    /// <para>
    /// A showroom pair splits the change between its two leaf widths.
    /// </para>
    /// </summary>
    /// <param name="frame">The frame, as passed to <see cref="WidthContribution"/>.</param>
    /// <param name="leaf">
    /// Its leaf. Pass <c>null</c> to adjust the frame alone.
    /// </param>
    /// <param name="delta">How far to open (+) or close (−) the opening.</param>
    public static void ApplyDelta(DoorFrame frame, DoorLeaf leaf, double delta)
    {
        // Near-zero steps are ignored so rounding noise never rewrites the widths.
        if (MathEx.AreApproximatelySame(delta, 0d))
            return;

        // Clamp at zero rather than going negative.
        frame.Width = AtLeastZero(frame.Width + delta);

        if (leaf == null)
            return;

        // The leaf tracks the frame by the same delta so the width check in the validator stays
        // satisfied.
        leaf.OpeningWidth = AtLeastZero(leaf.OpeningWidth + delta);

        // A showroom pair splits the opening between its two leaves, so they split the change the same way
        // to stay summing to it.
        if (!leaf.IsShowroomDoors)
            return;

        // Even split keeps the pair summing to the opening, e.g. +2 gives each leaf +1; clamping
        // either side at zero can break that sum.
        var half = delta / 2;
        leaf.LeftLeafWidth = AtLeastZero(leaf.LeftLeafWidth + half);
        leaf.RightLeafWidth = AtLeastZero(leaf.RightLeafWidth + half);
    }

    /// <summary>
    /// Widths never go negative; a clamp swallows the rest of the step, so undoing the delta does
    /// not restore the old value.
    /// </summary>
    private static double AtLeastZero(double value) => value < 0 ? 0 : value;
}
