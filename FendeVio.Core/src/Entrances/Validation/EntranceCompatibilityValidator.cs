/*
 * Checks one frame and one leaf and collects every problem as an EntranceCompatibilityIssue rather
 * than stopping at the first. Validate runs three stages in a fixed order: missing-part issues
 * (Entrance mode only), then the leaf's own gap, width and midrail checks whenever a leaf exists,
 * then field-by-field comparison of frame and leaf when both exist. Each issue carries a constant
 * from Codes, the frame and leaf field names the user can edit, and the drawn parts to highlight.
 * Enum values in messages go through Describe. Nothing is kept between calls; all helpers are
 * static.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Core.Entrances.Validation;

/// <summary>
/// Cross-checks a frame against a leaf: the same door from two angles, which have to agree before the
/// entrance can be cut, packed and priced.
/// </summary>
/// <remarks>
/// Each row can be valid on its own; these checks need the frame and the leaf together, and also check the
/// leaf's own gaps, widths and midrails.
/// </remarks>
public class EntranceCompatibilityValidator
{
    /// <summary>
    /// In any mode other than Entrance, a null frame or leaf raises no issue; the checks that need
    /// it are just skipped. Issues come out in stage order: missing parts, leaf-only, then pairing.
    /// </summary>
    public EntranceValidationResult Validate(DoorFrame frame, DoorLeaf leaf, EntranceEditorMode mode)
    {
        var issues = new List<EntranceCompatibilityIssue>();

        if (mode == EntranceEditorMode.Entrance)
        {
            if (frame == null)
                issues.Add(new EntranceCompatibilityIssue(
                    Codes.MissingFrame,
                    "This entrance has no door frame selected.",
                    EntranceIssueSeverity.Error,
                    blocksOrder: true));

            if (leaf == null)
                issues.Add(new EntranceCompatibilityIssue(
                    Codes.MissingLeaf,
                    "This entrance has no door leaf selected.",
                    EntranceIssueSeverity.Warning,
                    blocksOrder: false));
        }

        // The leaf's own checks need no frame.
        if (leaf != null)
            ValidateLeafOnItsOwn(issues, leaf);

        // Pairing only makes sense when both halves are there to pair.
        if (frame != null && leaf != null)
            ValidateFrameAgainstLeaf(issues, frame, leaf);

        return new EntranceValidationResult(issues);
    }

    /// <summary>
    /// Six independent comparisons, each adding at most one issue, so a badly mismatched pair can
    /// report all six. Sizes use MathEx's approximate equality, while enum-like fields must match
    /// exactly.
    /// </summary>
    private static void ValidateFrameAgainstLeaf(List<EntranceCompatibilityIssue> issues, DoorFrame frame, DoorLeaf leaf)
    {
        if (frame.Hand != leaf.Hand)
        {
            issues.Add(new EntranceCompatibilityIssue(
                Codes.HandMismatch,
                $"The frame is handed {Describe(frame.Hand)} but the leaf is handed {Describe(leaf.Hand)}.",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                frameFields: new[] { nameof(DoorFrame.Hand) },
                leafFields: new[] { nameof(DoorLeaf.Hand) },
                parts: new[] { EntrancePartKind.LeafOutline, EntrancePartKind.SwingIndicator }));
        }

        // For example, a 36" frame with a leaf built for 35.875" is flagged, and the message shows
        // each value with at most three decimals.
        if (!MathEx.AreApproximatelySame(frame.Width, leaf.OpeningWidth))
        {
            issues.Add(new EntranceCompatibilityIssue(
                Codes.WidthMismatch,
                $"The frame opening is {frame.Width:0.###}\" wide but the leaf is built for {leaf.OpeningWidth:0.###}\".",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                frameFields: new[] { nameof(DoorFrame.Width) },
                leafFields: new[] { nameof(DoorLeaf.OpeningWidth) },
                parts: new[] { EntrancePartKind.FrameOpening, EntrancePartKind.LeafOutline }));
        }

        if (!MathEx.AreApproximatelySame(frame.Height, leaf.OpeningHeight))
        {
            issues.Add(new EntranceCompatibilityIssue(
                Codes.HeightMismatch,
                $"The frame opening is {frame.Height:0.###}\" tall but the leaf is built for {leaf.OpeningHeight:0.###}\".",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                frameFields: new[] { nameof(DoorFrame.Height) },
                leafFields: new[] { nameof(DoorLeaf.OpeningHeight) },
                parts: new[] { EntrancePartKind.FrameOpening, EntrancePartKind.LeafOutline }));
        }

        if (frame.ClosureType != leaf.ClosureType)
        {
            issues.Add(new EntranceCompatibilityIssue(
                Codes.ClosureMismatch,
                $"The frame is prepped for {Describe(frame.ClosureType)} but the leaf is prepped for {Describe(leaf.ClosureType)}.",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                frameFields: new[] { nameof(DoorFrame.ClosureType) },
                leafFields: new[] { nameof(DoorLeaf.ClosureType) }));
        }

        // The two models name this concept differently: the frame's Pivot is compared with the
        // leaf's Hinge, and each side's issue field lists its own name.
        if (frame.Pivot != leaf.Hinge)
        {
            issues.Add(new EntranceCompatibilityIssue(
                Codes.HingeMismatch,
                $"The frame uses {Describe(frame.Pivot)} but the leaf uses {Describe(leaf.Hinge)}.",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                frameFields: new[] { nameof(DoorFrame.Pivot) },
                leafFields: new[] { nameof(DoorLeaf.Hinge) }));
        }

        if (frame.Swing != leaf.Swing)
        {
            issues.Add(new EntranceCompatibilityIssue(
                Codes.SwingMismatch,
                $"The frame swings {Describe(frame.Swing)} but the leaf swings {Describe(leaf.Swing)}.",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                frameFields: new[] { nameof(DoorFrame.Swing) },
                leafFields: new[] { nameof(DoorLeaf.Swing) },
                parts: new[] { EntrancePartKind.SwingIndicator }));
        }
    }

    /// <summary>
    /// Adds at most one issue for each rule. The midrail rule stops at the first bad midrail, so a
    /// leaf yields at most four issues here.
    /// </summary>
    private static void ValidateLeafOnItsOwn(List<EntranceCompatibilityIssue> issues, DoorLeaf leaf)
    {
        // A single leaf has a hinge-side and a latch-side gap; a double has a hinge-side gap at each jamb and
        // one latch-side gap between its leaves.
        var horizontalGaps = leaf.Hand == Hand.Pair
            ? leaf.HingeSideGap * 2 + leaf.LatchSideGap
            : leaf.HingeSideGap + leaf.LatchSideGap;

        // A zero or negative OpeningWidth skips this check. Equality also fails, since it leaves
        // no width for the leaf. Example: a pair with 0.125" hinge-side gaps and a 0.25"
        // latch-side gap totals 0.5", which passes in a 36" opening.
        if (leaf.OpeningWidth > 0 && horizontalGaps >= leaf.OpeningWidth)
            issues.Add(new EntranceCompatibilityIssue(
                Codes.LeafTooWideForGaps,
                $"The side gaps total {horizontalGaps:0.###}\", which leaves no room in a {leaf.OpeningWidth:0.###}\" opening.",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                leafFields: new[]
                {
                    nameof(DoorLeaf.HingeSideGap),
                    nameof(DoorLeaf.LatchSideGap),
                    nameof(DoorLeaf.OpeningWidth)
                },
                parts: new[] { EntrancePartKind.LeafOutline }));

        // The threshold takes vertical room just as the gaps do, so it counts against the opening
        // height.
        var verticalGaps = leaf.TopGap + leaf.BottomGap + leaf.ThresholdHeight;

        // As with width, the check runs only when OpeningHeight is positive, and a total equal to
        // the height also fails.
        if (leaf.OpeningHeight > 0 && verticalGaps >= leaf.OpeningHeight)
            issues.Add(new EntranceCompatibilityIssue(
                Codes.LeafTooShortForGaps,
                $"The top gap, bottom gap and threshold total {verticalGaps:0.###}\", which leaves no room in a {leaf.OpeningHeight:0.###}\" opening.",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                leafFields: new[]
                {
                    nameof(DoorLeaf.TopGap),
                    nameof(DoorLeaf.BottomGap),
                    nameof(DoorLeaf.ThresholdHeight),
                    nameof(DoorLeaf.OpeningHeight)
                },
                parts: new[] { EntrancePartKind.LeafOutline, EntrancePartKind.Threshold }));

        // Only showroom leaves carry separate left and right widths.
        // RemovableMullionOpening.ApplyDelta keeps them summing by giving each half of any width
        // change. Example: 17.5" + 18" = 35.5" against a 36" opening raises this issue.
        if (leaf.IsShowroomDoors && !MathEx.AreApproximatelySame(leaf.LeftLeafWidth + leaf.RightLeafWidth, leaf.OpeningWidth))
            issues.Add(new EntranceCompatibilityIssue(
                Codes.ShowroomWidthsDoNotSum,
                $"The two leaf widths total {leaf.LeftLeafWidth + leaf.RightLeafWidth:0.###}\" but the opening is {leaf.OpeningWidth:0.###}\".",
                EntranceIssueSeverity.Error,
                blocksOrder: true,
                leafFields: new[]
                {
                    nameof(DoorLeaf.LeftLeafWidth),
                    nameof(DoorLeaf.RightLeafWidth),
                    nameof(DoorLeaf.OpeningWidth)
                },
                parts: new[] { EntrancePartKind.LeafOutline }));

        // Midrails must sit strictly inside the leaf's usable height.
        var usableHeight = leaf.OpeningHeight - verticalGaps;

        // An empty MidRails list adds nothing.
        foreach (var midRail in leaf.MidRails)
        {
            // When the gaps use up the whole opening height, no midrail is judged at all. The gap
            // issue above covers that case only when OpeningHeight is positive.
            if (usableHeight <= 0)
                return;

            // A midrail's height must lie strictly between 0 and the usable height. Example: an
            // 84" opening with a 0.125" top gap, 0.5" bottom gap and 0.5" threshold leaves
            // 82.875"; a midrail at 40" passes, while one at 82.875" fails.
            if (midRail.Height <= 0 || midRail.Height >= usableHeight)
            {
                issues.Add(new EntranceCompatibilityIssue(
                    Codes.MidRailOutsideLeaf,
                    $"A midrail at {midRail.Height:0.###}\" falls outside the {usableHeight:0.###}\" tall leaf.",
                    EntranceIssueSeverity.Error,
                    blocksOrder: true,
                    leafFields: new[] { nameof(DoorLeaf.MidRails) },
                    parts: new[] { EntrancePartKind.LeafMidRail }));
                // Later midrails go unchecked, so the user sees one midrail issue at a time.
                return;
            }
        }
    }

    /// <summary>
    /// The enum value's <see cref="DescriptionAttribute"/> text, or its name when it has none.
    /// </summary>
    private static string Describe(Enum value)
    {
        // A value that names no declared member, such as a combined flags value or an out-of-range
        // number, gives a string that matches no field. Then field is null and the fallback below
        // is used.
        var field = value.GetType().GetField(value.ToString());
        var description = field?.GetCustomAttribute<DescriptionAttribute>()?.Description;
        return description ?? value.ToString();
    }

    /// <summary>
    /// A stable identifier per rule, so a result can be told apart from the rest of the entrance's.
    /// </summary>
    public static class Codes
    {
        /// <summary>
        /// These strings become EntranceCompatibilityIssue.Code, so a caller matching on a code
        /// depends on the exact text. Their numbering does not follow the order in which Validate
        /// emits them.
        /// </summary>
        public const string HandMismatch = "ENTRANCE-COMPAT-01";
        public const string WidthMismatch = "ENTRANCE-COMPAT-02";
        public const string HeightMismatch = "ENTRANCE-COMPAT-03";
        public const string ClosureMismatch = "ENTRANCE-COMPAT-04";
        public const string HingeMismatch = "ENTRANCE-COMPAT-05";
        public const string SwingMismatch = "ENTRANCE-COMPAT-06";
        public const string LeafTooWideForGaps = "ENTRANCE-COMPAT-07";
        public const string LeafTooShortForGaps = "ENTRANCE-COMPAT-08";
        public const string ShowroomWidthsDoNotSum = "ENTRANCE-COMPAT-09";
        public const string MidRailOutsideLeaf = "ENTRANCE-COMPAT-10";
        public const string MissingFrame = "ENTRANCE-COMPAT-11";
        public const string MissingLeaf = "ENTRANCE-COMPAT-12";
    }
}
