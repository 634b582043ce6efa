/*
 * Inserts a new panel into an elevation and renumbers the panel and vertical references held by
 * its commands and center lines so they move past the new panel. GetBlockReason checks the
 * position, the panel cap and existing merges, and Apply runs that same check before changing
 * anything. Apply then passes each command through RemapCommand, shifts center-line verticals, and
 * only afterwards increments the panel count and clears the proposal image. Ranges that straddle
 * the insert point grow by one, and ranges at or after it shift by one. Horizontal commands may
 * also be widened to include the new panel under straddle, edge and entrance rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Models;

public static class ElevationPanelInsert
{
    /// <summary>
    /// The check uses count &gt;= MaxPanelCount before inserting, so 199 panels can still grow to
    /// 200, but 200 cannot grow further.
    /// </summary>
    public const int MaxPanelCount = 200;

    /// <summary>
    /// Returns null when the elevation can accept a new panel at <paramref name="insertAtPanel"/>;
    /// otherwise a user-facing reason the insert is not allowed there.
    /// </summary>
    public static string? GetBlockReason(Elevation elevation, int insertAtPanel)
    {
        if (elevation is null) throw new ArgumentNullException(nameof(elevation));

        int count = elevation.NumberOfPanels;
        // Valid positions run from 1 to count + 1, where count + 1 appends after the last panel.
        // With 5 panels, 6 is accepted and 7 is rejected.
        if (insertAtPanel < 1 || insertAtPanel > count + 1)
            return $"Insert position must be between panel 1 and {count + 1}.";

        if (count >= MaxPanelCount)
            return $"Elevations cannot have more than {MaxPanelCount} panels.";

        // With no commands there is no merge to check.
        if (elevation.Commands is null) return null;

        // A pre-existing merge would have to grow to contain the new panel.
        foreach (var cmd in elevation.Commands)
        {
            // A merge of 3–5 blocks an insert at 4 or 5. An insert at 3 is allowed and later
            // shifts the merge to 4–6. An insert at 6 leaves the merge untouched.
            if (cmd is MergeCommand merge && RangeWouldExpand(merge.FromPanel, merge.ToPanel, insertAtPanel))
                return "Cannot insert a panel inside a merge. Click a vertical on either side of the merge instead.";
        }

        return null;
    }

    public static void Apply(Elevation elevation, int insertAtPanel)
    {
        if (elevation is null) throw new ArgumentNullException(nameof(elevation));

        // Reusing GetBlockReason means Apply enforces exactly the same rules the caller can query
        // beforehand, and it throws with the same message.
        string? blockReason = GetBlockReason(elevation, insertAtPanel);
        if (blockReason is not null)
            throw new InvalidOperationException(blockReason);

        if (elevation.Commands is not null)
        {
            // The entrance coverage is captured once, before any command is remapped, so it holds
            // pre-insert panel numbers. Because of this, the order of commands in the list does
            // not affect horizontal widening.
            var entranceCoveredPanels = GetEntranceCoveredPanels(elevation);
            foreach (var cmd in elevation.Commands)
                RemapCommand(cmd, insertAtPanel, elevation, entranceCoveredPanels);
        }

        if (elevation.CenterLines is not null)
        {
            foreach (var cl in elevation.CenterLines)
                cl.VerticalNumber = RemapVertical(cl.VerticalNumber, insertAtPanel);
        }

        // The count is raised only after the commands are remapped, because
        // ShouldExtendAgainstJambOrEntrance compares insertAt with the old NumberOfPanels + 1 to
        // detect an append.
        elevation.NumberOfPanels += 1;
        elevation.ProposalImageBytes = null;
        elevation.ProposalImageFingerprint = null;
    }

    /// <summary>
    /// Inserting at 5 turns panel 5 into 6 and leaves panel 4 as it is. The new panel takes number
    /// insertAt.
    /// </summary>
    internal static int RemapPanel(int panel, int insertAt)
        => panel >= insertAt ? panel + 1 : panel;

    internal static int RemapVertical(int vertical, int insertAt)
    {
        // A vertical of -1 passes through unchanged. Any other vertical at or above insertAt moves
        // up by one, so inserting at 3 turns vertical 3 into 4.
        if (vertical == -1) return vertical;
        return vertical >= insertAt ? vertical + 1 : vertical;
    }

    private static void RemapCommand(
        ElevationCommand command,
        int insertAt,
        Elevation elevation,
        IReadOnlyCollection<int> entranceCoveredPanels)
    {
        // Each command either mutates its own numbering in place or, for the bare cases near the
        // end, is left untouched. Any type not listed falls to the default and throws, so the
        // insert cannot silently skip a command.
        switch (command)
        {
            case FixedWidthCommand fixedWidth when fixedWidth.Panels is not null:
                fixedWidth.Panels = ShiftPanelList(fixedWidth.Panels, insertAt);
                break;

            case PanelHeightCommand panelHeight when panelHeight.Panels is not null:
                panelHeight.Panels = ShiftPanelList(panelHeight.Panels, insertAt);
                break;

            case BulkheadCommand bulkhead:
                if (bulkhead.PanelList is not null)
                    bulkhead.PanelList = ShiftPanelList(bulkhead.PanelList, insertAt);
                (bulkhead.StartPanel, bulkhead.EndPanel) =
                    RemapInclusiveRange(bulkhead.StartPanel, bulkhead.EndPanel, insertAt);
                break;

            // Horizontal lists are either widened to include the new panel or only shifted, as
            // decided by ShouldIncludeNewPanel.
            case HorizontalCommandBase horizontalCommand when horizontalCommand.Panels is not null:
                horizontalCommand.Panels = ShouldIncludeNewPanel(
                    horizontalCommand.Panels,
                    insertAt,
                    horizontalCommand.IsContinuous,
                    elevation,
                    entranceCoveredPanels)
                    ? ExpandPanelList(horizontalCommand.Panels, insertAt)
                    : ShiftPanelList(horizontalCommand.Panels, insertAt);
                break;

            case EntranceCommand entranceCommand:
                (entranceCommand.StartPanel, entranceCommand.EndPanel) =
                    RemapInclusiveRange(entranceCommand.StartPanel, entranceCommand.EndPanel, insertAt);
                break;

            case GlassCommand glassCommand:
                glassCommand.ColumnIndex = RemapPanel(glassCommand.ColumnIndex, insertAt);
                break;

            case StopAdapterCommand stopAdapterCommand:
                stopAdapterCommand.ColumnIndex = RemapPanel(stopAdapterCommand.ColumnIndex, insertAt);
                break;

            case MergeCommand mergeCommand:
                (mergeCommand.FromPanel, mergeCommand.ToPanel) =
                    RemapInclusiveRange(mergeCommand.FromPanel, mergeCommand.ToPanel, insertAt);
                break;

            case OperableWindowCommand operableWindowCommand:
                operableWindowCommand.GlassLocationLabels =
                    RemapGlassLocationLabels(operableWindowCommand.GlassLocationLabels, insertAt);
                break;

            case SpliceCommand spliceCommand:
            {
                RemapSplice(spliceCommand, insertAt);
                break;
            }

            case UpdateAssemblyCommand updateCommand:
            {
                // The three vertical assembly types number by vertical and so keep -1 as is. Every
                // other assembly type is numbered by panel.
                updateCommand.MetaColumnNumber = IsVerticalAssembly(updateCommand.Type)
                    ? RemapVertical(updateCommand.MetaColumnNumber, insertAt)
                    : RemapPanel(updateCommand.MetaColumnNumber, insertAt);
                break;
            }

            case ExcludeCommand excludeCommand:
                RemapExclude(excludeCommand, insertAt);
                break;

            // Rake and arch commands carry nothing to remap. The other three bare cases catch list
            // commands whose panel list is null, which the guarded cases above did not match, and
            // leave them unchanged instead of throwing.
            case NewRakeCommand:
            case ArchCommand:
            case FixedWidthCommand:
            case PanelHeightCommand:
            case HorizontalCommandBase:
                break;

            default:
                throw new NotSupportedException(
                    $"{nameof(ElevationPanelInsert)} does not handle command type '{command.GetType().Name}'.");
        }
    }

    private static void RemapSplice(SpliceCommand splice, int insertAt)
    {
        // Only vertical splices renumber their Selection. The selections of other splice types are
        // left as they are.
        if (splice.Type is SpliceType.Vertical && splice.Selection is not null)
        {
            splice.Selection = splice.Selection
                .Select(n => RemapVertical(n, insertAt))
                .ToList();
        }

        if (splice.RelativeLocations is not null)
        {
            // Each location is rebuilt with a with-expression. Panel targets go through RemapPanel
            // and all other targets through RemapVertical.
            splice.RelativeLocations = splice.RelativeLocations
                .Select(location =>
                {
                    int remapped = location.Target is RelativeLocationTarget.Panel
                        ? RemapPanel((int)location.TargetNumber, insertAt)
                        : RemapVertical((int)location.TargetNumber, insertAt);
                    return location with { TargetNumber = remapped };
                })
                .ToArray();
        }
    }

    private static void RemapExclude(ExcludeCommand exclude, int insertAt)
    {
        // ReceptorRun exclusions keep their number. MetaHorizontal numbers are treated as panels,
        // and every other type as a vertical.
        if (string.Equals(exclude.Type, "ReceptorRun", StringComparison.Ordinal))
            return;

        if (string.Equals(exclude.Type, "MetaHorizontal", StringComparison.Ordinal))
            exclude.Number = RemapPanel(exclude.Number, insertAt);
        else
            exclude.Number = RemapVertical(exclude.Number, insertAt);
    }

    private static List<int> ShiftPanelList(IEnumerable<int> panels, int insertAt)
        => panels.Select(p => RemapPanel(p, insertAt)).ToList();

    private static List<int> ExpandPanelList(IEnumerable<int> panels, int insertAt)
    {
        // Inserting at 4 into (3, 4, 5) shifts the list to (3, 5, 6) and then adds 4, giving (3,
        // 4, 5, 6). Sorting and removing duplicates keep the result ordered whichever edge gained
        // the panel.
        var shifted = ShiftPanelList(panels, insertAt);
        if (!shifted.Contains(insertAt))
            shifted.Add(insertAt);
        return shifted.Distinct().OrderBy(p => p).ToList();
    }

    /// <summary>True when inserting at <paramref name="insertAt"/> should widen the panel list
    /// to include the new panel rather than only shift it.</summary>
    private static bool ShouldIncludeNewPanel(
        IEnumerable<int> panels,
        int insertAt,
        bool isContinuous,
        Elevation elevation,
        IReadOnlyCollection<int> entranceCoveredPanels)
    {
        // The straddle rule is tried first. The edge and entrance rule only decides cases where
        // the insert point is not inside a qualifying span.
        var list = panels.ToList();
        if (ShouldExpand(list, insertAt, isContinuous))
            return true;

        return ShouldExtendAgainstJambOrEntrance(list, insertAt, elevation, entranceCoveredPanels);
    }

    /// <summary>Straddle rule: the insert point lies inside the list's span and the
    /// list is contiguous (or the command is continuous).</summary>
    private static bool ShouldExpand(IEnumerable<int> panels, int insertAt, bool isContinuous)
    {
        var list = panels.ToList();
        // A single-panel list can never straddle, because the minimum and maximum are equal. A
        // non-contiguous list such as (2, 6) with an insert at 4 widens only when the command is
        // continuous.
        if (list.Count == 0) return false;
        if (!Straddles(list, insertAt)) return false;
        return isContinuous || IsContiguous(list);
    }

    /// <summary>
    /// Extends a list at one of its edges when the new panel is appended at the
    /// end of the elevation, inserted at the start, or sits next to a panel
    /// covered by an entrance.
    /// </summary>
    private static bool ShouldExtendAgainstJambOrEntrance(
        IReadOnlyList<int> panels,
        int insertAt,
        Elevation elevation,
        IReadOnlyCollection<int> entranceCoveredPanels)
    {
        if (panels.Count == 0) return false;

        // Both flags refer to pre-insert numbers. When both are true, the insert point lies inside
        // the list and is handled by the straddle rule, so this method returns false for it.
        bool adjacentBelow = insertAt > 1 && panels.Contains(insertAt - 1);
        bool atInsert = panels.Contains(insertAt);

        // Right-edge extension, e.g. (12, 13) + insert at 14.
        if (adjacentBelow && !atInsert)
            return insertAt == elevation.NumberOfPanels + 1
                || entranceCoveredPanels.Contains(insertAt);

        // Left-edge extension, e.g. (13, 14) + insert at 13.
        if (atInsert && !adjacentBelow)
            return insertAt == 1
                || (insertAt > 1 && entranceCoveredPanels.Contains(insertAt - 1));

        return false;
    }

    /// <summary>All panels covered by an entrance command's inclusive range.</summary>
    private static HashSet<int> GetEntranceCoveredPanels(Elevation elevation)
    {
        var covered = new HashSet<int>();
        if (elevation.Commands is null) return covered;

        foreach (var entrance in elevation.Commands.OfType<EntranceCommand>())
        {
            // A range whose StartPanel is greater than its EndPanel adds nothing, and panels
            // covered by several entrances are stored once.
            for (int p = entrance.StartPanel; p <= entrance.EndPanel; p++)
                covered.Add(p);
        }

        return covered;
    }

    private static bool Straddles(IReadOnlyList<int> panels, int insertAt)
        => panels.Min() < insertAt && insertAt <= panels.Max();

    private static bool IsContiguous(IReadOnlyList<int> panels)
    {
        // Duplicates are removed before the check, so (3, 3, 4) counts as contiguous, while a
        // single distinct panel does not.
        var sorted = panels.Distinct().OrderBy(p => p).ToList();
        if (sorted.Count <= 1) return false;
        for (int index = 1; index < sorted.Count; index++)
        {
            if (sorted[index] != sorted[index - 1] + 1) return false;
        }
        return true;
    }

    /// <summary>Whether [from, to] straddles the insertion point: its low edge
    /// below it and its high edge at or past it.</summary>
    private static bool RangeWouldExpand(int from, int to, int insertAt)
        => from < insertAt && insertAt <= to;

    /// <summary>Shift a command-owned inclusive range: one that ends below the
    /// insert point is untouched, at or above it shifts wholly right, and a
    /// range straddling the insert point grows by one.</summary>
    private static (int From, int To) RemapInclusiveRange(int from, int to, int insertAt)
    {
        // Inserting at 4 leaves (1, 3) as it is, moves (4, 6) to (5, 7), and grows (2, 5) to (2,
        // 6).
        if (to < insertAt) return (from, to);
        if (from >= insertAt) return (from + 1, to + 1);
        return (from, to + 1);
    }

    private static List<string> RemapGlassLocationLabels(List<string>? labels, int insertAt)
    {
        // A null label list comes back as a new empty list, so the command always ends up with a
        // non-null list.
        if (labels is null) return [];
        return labels
            .Select(label =>
            {
                var match = GlassLocationLabelRegex.Match(label);
                // Labels that do not match the pattern are kept verbatim. Matching labels have
                // only the panel digits remapped, and the text after # is copied unchanged.
                if (!match.Success) return label;

                int panel = int.Parse(match.Groups[1].Value);
                return $"g{RemapPanel(panel, insertAt)}#{match.Groups[2].Value}";
            })
            .ToList();
    }

    private static bool IsVerticalAssembly(AssemblyType type)
        => type is AssemblyType.VerticalFile
                 or AssemblyType.VerticalBulkhead
                 or AssemblyType.VerticalCombined;

    // "g12#GT1, GT2" -> "g13#GT1, GT2"
    private static readonly Regex GlassLocationLabelRegex = new(
        @"^g(\d+)#(.*)$",
        RegexOptions.CultureInvariant);
}
