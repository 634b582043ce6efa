/*
 * Removes one 1-based panel from an elevation and renumbers everything that referred to panels
 * after it. Before anything changes, a caller can check whether the removal is allowed and preview
 * which commands it will delete or shrink, and can turn that preview into a confirmation prompt.
 * Apply re-runs the check and throws if it fails. It then mutates every command in place, drops
 * the ones left with no remaining panel, deletes or shifts center lines, decrements the panel
 * count and clears the stored proposal image. Throughout, a reference to the removed panel is
 * dropped, later numbers move down by one, and a vertical number of -1 passes through unchanged.
 */
using System.Text;
using System.Text.RegularExpressions;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Models;

public static class ElevationPanelRemove
{
    /// <summary>
    /// Matches labels of the form "g&lt;digits&gt;#&lt;rest&gt;". Group 1 is the panel number that
    /// gets renumbered, and group 2 is copied back unchanged.
    /// </summary>
    private static readonly Regex GlassLocationLabelRegex = new("^g(\\d+)#(.*)$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Returns null when the removal is allowed, otherwise a user-facing reason. The checks run in
    /// order (range, then the only-panel case, then a flexible panel), and the first one that fails
    /// wins.
    /// </summary>
    public static string? GetBlockReason(Elevation elevation, int removePanel)
    {
        if (elevation == null)
            throw new ArgumentNullException(nameof(elevation));

        var panelCount = elevation.NumberOfPanels;
        // The valid range is inclusive and 1-based, so with 4 panels the values 0 and 5 are
        // rejected.
        if (removePanel < 1 || removePanel > panelCount)
            return $"Remove panel must be between 1 and {panelCount}.";

        // Once the range check has passed, a count of 1 can only mean the request is to remove the
        // sole panel.
        if (panelCount <= 1)
            return "Elevations must have at least one panel.";

        // Another panel must be left that no entrance or fixed width pins, so that it can take up
        // the width freed by the removal.
        if (!HasRemainingFlexiblePanel(elevation, removePanel))
            return "Cannot remove the last flexible panel. Free a remaining panel width, or change the elevation width, so leftover can be absorbed.";

        return null;
    }

    /// <summary>
    /// Builds the preview used by BuildConfirmMessage without changing anything. Each test mirrors
    /// what RemapCommand will do. Entrances and merges are listed whenever they cover the panel,
    /// whether they will shrink or be removed. List-based commands are listed only when they would
    /// end up empty. For each command only the first matching case adds a line.
    /// </summary>
    public static IReadOnlyList<string> GetStakeLines(Elevation elevation, int removePanel)
    {
        if (elevation == null)
            throw new ArgumentNullException(nameof(elevation));

        var lines = new List<string>();
        // With no commands the result is empty, and the glass check below is skipped as well.
        if (elevation.Commands == null)
            return lines;

        foreach (var command in elevation.Commands)
        {
            switch (command)
            {
                case EntranceCommand entrance when RangeContains(entrance.StartPanel, entrance.EndPanel, removePanel):
                    lines.Add(DescribeEntranceStake(entrance, removePanel));
                    break;
                case MergeCommand merge when RangeContains(merge.FromPanel, merge.ToPanel, removePanel):
                    lines.Add(DescribeMergeStake(merge, removePanel));
                    break;
                case OperableWindowCommand operable when WouldDeleteOperableWindow(operable, removePanel):
                    lines.Add("Remove operable window on this panel");
                    break;
                // A null Panels list is not reported, because RemapCommand keeps such commands.
                case FixedWidthCommand fixedWidth when WouldDeletePanelList(fixedWidth.Panels, removePanel):
                    lines.Add($"Drop the {FormatInches(fixedWidth.Width)} width on this panel");
                    break;
                case PanelHeightCommand heightCommand when WouldDeletePanelList(heightCommand.Panels, removePanel):
                    lines.Add("Drop the height command on this panel");
                    break;
                case BulkheadCommand bulkhead when WouldDeletePanelList(bulkhead.PanelList, removePanel):
                    lines.Add("Drop the bulkhead on this panel");
                    break;
                case HorizontalCommandBase horizontal when WouldDeletePanelList(horizontal.Panels, removePanel):
                    lines.Add("Drop the horizontal that only covered this panel");
                    break;
            }
        }

        // Glass and stop adapters on the removed column share one line, however many of these
        // commands sit there, and it always comes after the per-command lines.
        if (elevation.Commands.OfType<GlassCommand>().Any(c => c.ColumnIndex == removePanel) ||
            elevation.Commands.OfType<StopAdapterCommand>().Any(c => c.ColumnIndex == removePanel))
        {
            lines.Add("Remove glass / stop adapter on this panel");
        }

        return lines;
    }

    /// <summary>
    /// Assembles the prompt: a question line, then either a bulleted "This will also" list or a
    /// blank line, then a closing warning. Lines are separated with \r\n.
    /// </summary>
    public static string BuildConfirmMessage(Elevation elevation, int removePanel)
    {
        if (elevation == null)
            throw new ArgumentNullException(nameof(elevation));

        var sb = new StringBuilder();
        sb.Append("Remove panel ");
        sb.Append(removePanel);
        sb.Append("? Opening width stays the same; leftover is shared with remaining flexible panels.");

        var stakes = GetStakeLines(elevation, removePanel);
        if (stakes.Count > 0)
        {
            sb.Append("\r\n\r\nThis will also:\r\n");
            foreach (var line in stakes)
            {
                sb.Append("- ");
                sb.Append(line);
                sb.Append("\r\n");
            }
        }
        else
        {
            // Even with no consequences listed, a blank line is kept before the closing sentence,
            // so the layout matches the listed case.
            sb.Append("\r\n\r\n");
        }

        sb.Append("This cannot be undone.");
        return sb.ToString();
    }

    /// <summary>
    /// Mutates the elevation in place and throws InvalidOperationException with the block reason if
    /// the removal is not allowed. The check must run while NumberOfPanels still holds the old
    /// count, so the decrement comes last.
    /// </summary>
    public static void Apply(Elevation elevation, int removePanel)
    {
        if (elevation == null)
            throw new ArgumentNullException(nameof(elevation));

        var blockReason = GetBlockReason(elevation, removePanel);
        if (blockReason != null)
            throw new InvalidOperationException(blockReason);

        if (elevation.Commands != null)
        {
            // The loop runs over a copy, so removing a command does not alter the collection being
            // enumerated.
            foreach (var command in elevation.Commands.ToList())
            {
                // RemapCommand has already renumbered the command by the time it returns. False
                // means nothing of the command survives, so it is deleted.
                if (!RemapCommand(command, removePanel))
                    elevation.Commands.Remove(command);
            }
        }

        if (elevation.CenterLines != null)
        {
            // Removing panel 2 turns center lines on verticals 1, 2 and 3 into 1, (deleted) and 2.
            // A vertical number of -1 is never greater than a valid removePanel, so it stays as it
            // is.
            elevation.CenterLines.RemoveAll(centerLine => centerLine.VerticalNumber == removePanel);
            foreach (var centerLine in elevation.CenterLines)
            {
                if (centerLine.VerticalNumber > removePanel)
                    centerLine.VerticalNumber -= 1;
            }
        }

        elevation.NumberOfPanels -= 1;
        // The stored proposal image and its fingerprint are cleared together with the change in
        // panel count.
        elevation.ProposalImageBytes = null;
        elevation.ProposalImageFingerprint = null;
    }

    /// <summary>
    /// Maps an old panel number to its new one. With panel 3 removed, 2 stays 2, 3 becomes null and
    /// 5 becomes 4.
    /// </summary>
    internal static int? RemapPanel(int panel, int removePanel)
    {
        if (panel == removePanel)
            return null;

        return panel > removePanel ? panel - 1 : panel;
    }

    /// <summary>
    /// Works like RemapPanel except that -1 is returned unchanged. With panel 2 removed, -1 stays
    /// -1, 2 becomes null and 4 becomes 3.
    /// </summary>
    internal static int? RemapVertical(int vertical, int removePanel)
    {
        if (vertical == -1)
            return vertical;

        if (vertical == removePanel)
            return null;

        return vertical > removePanel ? vertical - 1 : vertical;
    }

    /// <summary>
    /// Renumbers a command in place and returns true to keep it or false to delete it. A command
    /// type without a case here throws NotSupportedException, so every new command type needs a
    /// case.
    /// </summary>
    private static bool RemapCommand(ElevationCommand command, int removePanel)
    {
        switch (command)
        {
            case FixedWidthCommand fixedWidth:
            {
                // A null list is left untouched and the command is kept.
                if (fixedWidth.Panels == null)
                    return true;

                var remapped = DropAndShiftPanelList(fixedWidth.Panels, removePanel);
                fixedWidth.Panels = remapped;
                // For example, Panels [3] with panel 3 removed becomes [], so the command is
                // deleted.
                return remapped.Count > 0;
            }
            case PanelHeightCommand heightCommand:
            {
                if (heightCommand.Panels == null)
                    return true;

                var remapped = DropAndShiftPanelList(heightCommand.Panels, removePanel);
                heightCommand.Panels = remapped;
                return remapped.Count > 0;
            }
            case BulkheadCommand bulkhead:
            {
                // The list is remapped before the range, so that a range which collapses can be
                // rebuilt from the list. For example, Start=End=3 with list [3,5] and panel 3
                // removed gives list [4] and Start=End=4.
                if (bulkhead.PanelList != null)
                    bulkhead.PanelList = DropAndShiftPanelList(bulkhead.PanelList, removePanel);

                var remapped = TryRemapInclusiveRange(bulkhead.StartPanel, bulkhead.EndPanel, removePanel);
                if (remapped == null)
                {
                    if (bulkhead.PanelList != null && bulkhead.PanelList.Count > 0)
                    {
                        bulkhead.StartPanel = bulkhead.PanelList.Min();
                        bulkhead.EndPanel = bulkhead.PanelList.Max();
                    }
                    else
                    {
                        // With no list, or an empty one, the range is set to 0..0. Because the
                        // return value depends only on the list, a bulkhead with a null list is
                        // still kept.
                        bulkhead.StartPanel = 0;
                        bulkhead.EndPanel = 0;
                    }
                }
                else
                {
                    bulkhead.StartPanel = remapped.Value.start;
                    bulkhead.EndPanel = remapped.Value.end;
                }

                return bulkhead.PanelList == null || bulkhead.PanelList.Count > 0;
            }
            case HorizontalCommandBase horizontal:
                if (horizontal.Panels == null)
                    return true;

                horizontal.Panels = DropAndShiftPanelList(horizontal.Panels, removePanel);
                return horizontal.Panels.Any();
            case EntranceCommand entrance:
            {
                // An entrance is deleted only when its range was exactly the removed panel. Any
                // other overlap shrinks its end by one.
                var remapped = TryRemapInclusiveRange(entrance.StartPanel, entrance.EndPanel, removePanel);
                if (remapped == null)
                    return false;

                entrance.StartPanel = remapped.Value.start;
                entrance.EndPanel = remapped.Value.end;
                return true;
            }
            case GlassCommand glass:
            {
                var remapped = RemapPanel(glass.ColumnIndex, removePanel);
                if (remapped == null)
                    return false;

                glass.ColumnIndex = remapped.Value;
                return true;
            }
            case StopAdapterCommand stopAdapter:
            {
                var remapped = RemapPanel(stopAdapter.ColumnIndex, removePanel);
                if (remapped == null)
                    return false;

                stopAdapter.ColumnIndex = remapped.Value;
                return true;
            }
            case MergeCommand merge:
            {
                var remapped = TryRemapInclusiveRange(merge.FromPanel, merge.ToPanel, removePanel);
                if (remapped == null)
                    return false;

                // A merge has to span at least two panels. For example, 2..3 with panel 3 removed
                // becomes 2..2, so the merge is deleted.
                if (remapped.Value.start == remapped.Value.end)
                    return false;

                merge.FromPanel = remapped.Value.start;
                merge.ToPanel = remapped.Value.end;
                return true;
            }
            case OperableWindowCommand operable:
                // Null labels become an empty list, and the command is then deleted. Labels that
                // do not match the pattern are kept verbatim, so they keep the command alive.
                operable.GlassLocationLabels = RemapGlassLocationLabels(operable.GlassLocationLabels, removePanel);
                return operable.GlassLocationLabels.Count > 0;
            case SpliceCommand splice:
                return RemapSplice(splice, removePanel);
            case UpdateAssemblyCommand update:
            {
                int? remapped;
                // The MetaMullion, MetaVertical and RegularMullion types use vertical numbering,
                // so -1 is preserved. Every other assembly type uses panel numbering.
                if (IsVerticalAssembly(update.Type))
                    remapped = RemapVertical(update.MetaColumnNumber, removePanel);
                else
                    remapped = RemapPanel(update.MetaColumnNumber, removePanel);

                if (remapped == null)
                    return false;

                update.MetaColumnNumber = remapped.Value;
                return true;
            }
            case ExcludeCommand exclude:
                return RemapExclude(exclude, removePanel);
            // Rake and arch commands are kept without any change.
            case NewRakeCommand:
            case ArchCommand:
                return true;
            default:
                throw new NotSupportedException($"ElevationPanelRemove does not handle command type '{command.GetType().Name}'.");
        }
    }

    /// <summary>
    /// Receptor splices are never touched. Other splices remap Selection (vertical only) and
    /// RelativeLocations, and only a vertical splice left with neither is deleted.
    /// </summary>
    private static bool RemapSplice(SpliceCommand splice, int removePanel)
    {
        if (splice.Type == SpliceType.Receptor)
            return true;

        if (splice.Type == SpliceType.Vertical && splice.Selection != null)
        {
            splice.Selection = splice.Selection
                .Select(n => RemapVertical(n, removePanel))
                .Where(n => n.HasValue)
                .Select(n => n!.Value)
                .ToList();
        }

        if (splice.RelativeLocations != null)
        {
            splice.RelativeLocations = splice.RelativeLocations
                .Select(location =>
                {
                    // A Target of 0 uses panel numbering and any other value uses vertical
                    // numbering. The `with` expression produces an updated copy of the location
                    // rather than editing the original.
                    var remapped = location.Target == 0
                        ? RemapPanel((int)location.TargetNumber, removePanel)
                        : RemapVertical((int)location.TargetNumber, removePanel);

                    return remapped == null ? null : location with { TargetNumber = remapped.Value };
                })
                .Where(location => location != null)
                .Select(location => location!)
                .ToArray();
        }

        if (splice.Type != SpliceType.Vertical)
            return true;

        // Only vertical splices reach this point. They survive if either a selection or a relative
        // location remains.
        var selectionEmpty = splice.Selection == null || splice.Selection.Count == 0;
        var locationsEmpty = splice.RelativeLocations == null || splice.RelativeLocations.Length == 0;
        return !(selectionEmpty && locationsEmpty);
    }

    /// <summary>
    /// "ReceptorRun" excludes are kept as they are. "MetaHorizontal" numbers are treated as panels.
    /// Any other type string is treated as a vertical, so -1 is preserved for it.
    /// </summary>
    private static bool RemapExclude(ExcludeCommand exclude, int removePanel)
    {
        if (string.Equals(exclude.Type, "ReceptorRun", StringComparison.Ordinal))
            return true;

        int? remapped;
        if (string.Equals(exclude.Type, "MetaHorizontal", StringComparison.Ordinal))
            remapped = RemapPanel(exclude.Number, removePanel);
        else
            remapped = RemapVertical(exclude.Number, removePanel);

        if (remapped == null)
            return false;

        exclude.Number = remapped.Value;
        return true;
    }

    /// <summary>
    /// Filters out the removed panel, shifts later panels, removes duplicates and sorts. For
    /// example, [5,2,3,3] with panel 3 removed becomes [2,4].
    /// </summary>
    private static List<int> DropAndShiftPanelList(IEnumerable<int> panels, int removePanel)
        => panels
            .Where(panel => panel != removePanel)
            .Select(panel => panel > removePanel ? panel - 1 : panel)
            .Distinct()
            .OrderBy(panel => panel)
            .ToList();

    /// <summary>
    /// Remaps the inclusive range from..to. A range entirely before the removed panel is returned
    /// unchanged, and one entirely after it shifts both ends down. A range covering the panel keeps
    /// its start and loses one from its end: with panel 4 removed, 3..6 becomes 3..5 and 4..6
    /// becomes 4..5. Null results only when the range was the removed panel alone.
    /// </summary>
    private static (int start, int end)? TryRemapInclusiveRange(int from, int to, int removePanel)
    {
        if (to < removePanel)
            return (from, to);

        if (from > removePanel)
            return (from - 1, to - 1);

        if (from == to)
            return null;

        var newFrom = from == removePanel ? removePanel : from;
        return (newFrom, to - 1);
    }

    /// <summary>
    /// Null input gives an empty list, and labels that do not match are copied unchanged. For
    /// example, with panel 3 removed, "g3#abc" is dropped and "g5#abc" becomes "g4#abc".
    /// </summary>
    private static List<string> RemapGlassLocationLabels(List<string>? labels, int removePanel)
    {
        if (labels == null)
            return new List<string>();

        var result = new List<string>();
        foreach (var label in labels)
        {
            var match = GlassLocationLabelRegex.Match(label);
            if (!match.Success)
            {
                result.Add(label);
                continue;
            }

            var panel = int.Parse(match.Groups[1].Value);
            var side = match.Groups[2].Value;
            if (panel == removePanel)
                continue;

            var remappedPanel = panel > removePanel ? panel - 1 : panel;
            result.Add($"g{remappedPanel}#{side}");
        }

        return result;
    }

    /// <summary>
    /// Collects the panels pinned by entrances and by fixed-width lists, then looks for any other
    /// panel that is free. For example, with 4 panels, an entrance on 1–2, a fixed width on [3] and
    /// panel 4 removed, no panel is free, so the result is false.
    /// </summary>
    private static bool HasRemainingFlexiblePanel(Elevation elevation, int removePanel)
    {
        var usedByEntrance = new HashSet<int>();
        var usedByFixed = new HashSet<int>();
        var coveredByFullList = false;

        if (elevation.Commands != null)
        {
            foreach (var entrance in elevation.Commands.OfType<EntranceCommand>())
            {
                // An entrance that spans only the removed panel will be deleted, and it would
                // contribute nothing here anyway.
                if (entrance.StartPanel == removePanel && entrance.EndPanel == removePanel)
                    continue;

                for (var panel = entrance.StartPanel; panel <= entrance.EndPanel; panel++)
                {
                    if (panel != removePanel)
                        usedByEntrance.Add(panel);
                }
            }

            // A fixed-width command with a null list counts as covering every panel, so no
            // flexible panel can remain.
            if (elevation.Commands.OfType<FixedWidthCommand>().Any(command => command.Panels == null))
                coveredByFullList = true;
            else
            {
                foreach (var panel in elevation.Commands
                             .OfType<FixedWidthCommand>()
                             .SelectMany(command => command.Panels ?? Enumerable.Empty<int>()))
                {
                    if (panel != removePanel)
                        usedByFixed.Add(panel);
                }
            }
        }

        for (var panel = 1; panel <= elevation.NumberOfPanels; panel++)
        {
            if (panel == removePanel)
                continue;

            if (usedByEntrance.Contains(panel) || coveredByFullList || usedByFixed.Contains(panel))
                continue;

            return true;
        }

        return false;
    }

    private static bool RangeContains(int from, int to, int panel)
        => from <= panel && panel <= to;

    /// <summary>
    /// True only for a non-empty list whose entries all equal the removed panel. For example, [3,3]
    /// with panel 3 removed gives true and [3,4] gives false. Null and empty lists give false.
    /// </summary>
    private static bool WouldDeletePanelList(IEnumerable<int>? panels, int removePanel)
    {
        if (panels == null)
            return false;

        var list = panels.ToList();
        return list.Count > 0 && list.All(panel => panel == removePanel);
    }

    /// <summary>
    /// Null or empty labels give false here, even though RemapCommand deletes such commands.
    /// </summary>
    private static bool WouldDeleteOperableWindow(OperableWindowCommand operable, int removePanel)
    {
        if (operable.GlassLocationLabels == null || operable.GlassLocationLabels.Count == 0)
            return false;

        return RemapGlassLocationLabels(operable.GlassLocationLabels, removePanel).Count == 0;
    }

    /// <summary>
    /// The label is "door", or "door &lt;code&gt;" when a code is set. For example, an entrance on
    /// 2–4 with panel 3 removed gives "Shrink door from panels 2–4 to panels 2–3".
    /// </summary>
    private static string DescribeEntranceStake(EntranceCommand entrance, int removePanel)
    {
        var label = string.IsNullOrWhiteSpace(entrance.Code) ? "door" : $"door {entrance.Code}";
        var range = FormatPanelRange(entrance.StartPanel, entrance.EndPanel);
        var remapped = TryRemapInclusiveRange(entrance.StartPanel, entrance.EndPanel, removePanel);
        if (remapped == null)
            return $"Remove {label} from this elevation";

        return $"Shrink {label} from {range} to {FormatPanelRange(remapped.Value.start, remapped.Value.end)}";
    }

    /// <summary>
    /// A merge that would shrink to a single panel is described as removed, which matches
    /// RemapCommand.
    /// </summary>
    private static string DescribeMergeStake(MergeCommand merge, int removePanel)
    {
        var range = FormatPanelRange(merge.FromPanel, merge.ToPanel);
        var remapped = TryRemapInclusiveRange(merge.FromPanel, merge.ToPanel, removePanel);
        if (remapped == null || remapped.Value.start == remapped.Value.end)
            return $"Remove the merge covering {range}";

        return $"Shrink the merge covering {range} to {FormatPanelRange(remapped.Value.start, remapped.Value.end)}";
    }

    private static string FormatPanelRange(int from, int to)
        => from == to ? $"panel {from}" : $"panels {from}–{to}";

    /// <summary>
    /// Null gives "fixed". A value within 1e-9 of a whole number prints without decimals
    /// (36.0000000001 gives 36"). Any other value uses the default current-culture formatting (36.5
    /// gives 36.5").
    /// </summary>
    private static string FormatInches(double? width)
    {
        if (width == null)
            return "fixed";

        var rounded = Math.Round(width.Value);
        if (Math.Abs(width.Value - rounded) < 0.000000001)
            return $"{rounded:0}\"";

        return $"{width.Value}\"";
    }

    private static bool IsVerticalAssembly(AssemblyType type)
        => type == AssemblyType.MetaMullion || type == AssemblyType.MetaVertical || type == AssemblyType.RegularMullion;
}
