/*
 * Mirrors an elevation left to right in place: it remaps 1-based panel numbers (panel p of n
 * becomes n + 1 - p) and 0-based vertical numbers (vertical v becomes n - v), reflects x
 * coordinates across OriginalWidth, and swaps every left/right pair it knows of. Apply walks each
 * command through MirrorCommand, which sends each command type to its own rule, then fixes caulk
 * joints, center lines and annotations. Clone gives a JSON deep copy to mirror, and
 * CloneAndFlipReferencedEntrances makes flipped copies of the entrances that a mirrored
 * elevation's entrance commands point at. Leaf-lite indices are flipped only by
 * FlipDoorLeafLiteIndices, which Apply does not call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MongoDB.Bson;
using Newtonsoft.Json;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Models.Json;

namespace FendeVio.Models;

public static class ElevationMirror
{
    /// <summary>
    /// Matches glass location labels of the form "g", a panel number, "#" and any tail; group 1 is
    /// the panel number and group 2 is the tail, which is kept unchanged.
    /// </summary>
    private static readonly Regex GlassLocationLabelRegex = new Regex("^g(\\d+)#(.*)$", RegexOptions.CultureInvariant);

    public static void Apply(Elevation elevation)
    {
        if (elevation == null)
        {
            throw new ArgumentNullException("elevation");
        }

        // Panel count and width are read once, before anything changes, so every command, center
        // line and annotation is mirrored against the same frame.
        int panelCount = elevation.NumberOfPanels;
        double width = elevation.OriginalWidth;
        if (elevation.Commands != null)
        {
            foreach (ElevationCommand command in elevation.Commands)
            {
                // A command type that MirrorCommand does not know throws here, and the commands
                // before it are already mirrored by then.
                MirrorCommand(command, panelCount, width);
            }
        }

        if (elevation.CaulkJoints != null)
        {
            // The left and right caulk joints trade places. Either value may be null, and a null
            // moves to the other side.
            double? left = elevation.CaulkJoints.Right;
            double? right = elevation.CaulkJoints.Left;
            elevation.CaulkJoints.Left = left;
            elevation.CaulkJoints.Right = right;
        }

        if (elevation.CenterLines != null)
        {
            foreach (CenterLine centerLine in elevation.CenterLines)
            {
                // Center lines sit on verticals, so they use the vertical rule. With 4 panels,
                // vertical 1 becomes vertical 3.
                centerLine.VerticalNumber = RemapVertical(centerLine.VerticalNumber, panelCount);
                centerLine.Position = FlipX(centerLine.Position, width);
                centerLine.OriginalPosition = FlipX(centerLine.OriginalPosition, width);
            }
        }

        if (elevation.Annotations != null)
        {
            foreach (Annotation annotation in elevation.Annotations)
            {
                // Only x is reflected. With width 120, an origin at 30 moves to 90, and y stays
                // unchanged.
                annotation.OriginX = FlipX(annotation.OriginX, width);
                if (annotation is LeaderAnnotation leaderAnnotation && leaderAnnotation.LeaderPoints != null)
                {
                    // A new list is built, so each leader point keeps its y value and only its x
                    // is reflected.
                    leaderAnnotation.LeaderPoints = leaderAnnotation.LeaderPoints
                        .Select(p => Tuple.Create(FlipX(p.Item1, width), p.Item2))
                        .ToList();
                }
            }
        }

        // Any stored proposal image is stale after geometry changes.
        elevation.ProposalImageBytes = null;
        elevation.ProposalImageFingerprint = null;
    }

    public static Elevation Clone(Elevation source)
    {
        if (source == null)
        {
            throw new ArgumentNullException("source");
        }

        // Serializing and deserializing with the shared project settings gives a copy that shares
        // no objects with the source, so mirroring the copy leaves the source untouched.
        JsonSerializerSettings settings = JsonSettings.CreateJsonSettings();
        string json = JsonConvert.SerializeObject(source, settings);
        Elevation clone = JsonConvert.DeserializeObject<Elevation>(json, settings);
        return clone ?? throw new InvalidOperationException("Elevation clone produced a null object.");
    }

    public static string AllocateSuffixedMark(IEnumerable<string> existing, string sourceMark, string suffix)
    {
        if (existing == null)
        {
            throw new ArgumentNullException("existing");
        }

        if (string.IsNullOrWhiteSpace(suffix))
        {
            throw new ArgumentNullException("suffix");
        }

        // Existing marks are trimmed and compared without regard to case, and blank marks are
        // skipped, so " d - Mirrored " counts as taken for "D - mirrored".
        var occupied = new HashSet<string>(
            existing.Where(m => !string.IsNullOrWhiteSpace(m)).Select(m => m.Trim()),
            StringComparer.OrdinalIgnoreCase);
        string trimmedSource = sourceMark?.Trim() ?? string.Empty;
        // The first candidate has no number, and later tries start at 2. If "D - mirrored" and "D
        // - mirrored 2" are both taken, the result is "D - mirrored 3". A null source mark gives "
        // - mirrored".
        string candidate = trimmedSource + " - " + suffix;
        int sequence = 1;
        while (occupied.Contains(candidate))
        {
            sequence++;
            candidate = $"{trimmedSource} - {suffix} {sequence}";
        }

        return candidate;
    }

    public static IReadOnlyList<Entrance> CloneAndFlipReferencedEntrances(Job job, Elevation mirrored)
    {
        if (job == null)
        {
            throw new ArgumentNullException("job");
        }

        if (mirrored == null)
        {
            throw new ArgumentNullException("mirrored");
        }

        // Holds each new entrance once, in the order each source entrance is first referenced.
        var sideEffects = new List<Entrance>();
        if (mirrored.Commands == null)
        {
            return sideEffects;
        }

        // Maps a source entrance id to its flipped clone, so several commands that point at the
        // same entrance share one clone and don't each make a copy.
        var clonedEntranceIds = new Dictionary<string, Entrance>();
        var occupiedMarks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // This is a lazy query. It is run again on each call to AllocateSuffixedMark, so it reads
        // the entrance command codes that are on the job's elevations at that moment.
        IEnumerable<string> existingMarks =
            job.Elevations.SelectMany(e => e.Commands?.OfType<EntranceCommand>() ?? Enumerable.Empty<EntranceCommand>())
                .Select(c => c.Code)
                .Where(c => !string.IsNullOrWhiteSpace(c));

        foreach (EntranceCommand command in mirrored.Commands.OfType<EntranceCommand>())
        {
            if (!clonedEntranceIds.TryGetValue(command.EntranceId, out Entrance clonedEntrance))
            {
                Entrance source = job.Entrances.FirstOrDefault(e => e.Id == command.EntranceId);
                if (source == null)
                {
                    // The commands handled before this one have already been repointed and renamed
                    // when this throws.
                    throw new InvalidOperationException("Entrance '" + command.EntranceId + "' was not found on the job.");
                }

                clonedEntrance = CloneAndFlipHanding(source);
                sideEffects.Add(clonedEntrance);
                clonedEntranceIds[command.EntranceId] = clonedEntrance;
            }

            // The command now points at the flipped clone instead of the original entrance.
            command.EntranceId = clonedEntrance.Id;
            // A blank code falls back to "D" as the base for the new mark.
            string sourceMark = string.IsNullOrWhiteSpace(command.Code) ? "D" : command.Code.Trim();
            command.Code = AllocateSuffixedMark(existingMarks.Concat(occupiedMarks), sourceMark, "mirrored");
            // Marks handed out in this loop are kept here as well, so two commands in the same
            // call never get the same mark.
            occupiedMarks.Add(command.Code);
        }

        return sideEffects;
    }

    /// <summary>
    /// Swaps leaf-lite index 1 and 2 on glass and stop adapter commands; a null or any other index
    /// stays unchanged. Apply does not do this step, and calling it twice restores the original
    /// indices.
    /// </summary>
    public static void FlipDoorLeafLiteIndices(Elevation elevation)
    {
        if (elevation?.Commands == null)
        {
            return;
        }

        foreach (ElevationCommand command in elevation.Commands)
        {
            switch (command)
            {
                case GlassCommand glass:
                    glass.DoorLeafLiteIndex = SwapLeafIndex(glass.DoorLeafLiteIndex);
                    break;
                case StopAdapterCommand adapter:
                    adapter.DoorLeafLiteIndex = SwapLeafIndex(adapter.DoorLeafLiteIndex);
                    break;
            }
        }
    }

    public static Entrance CloneAndFlipHanding(Entrance source)
    {
        if (source == null)
        {
            throw new ArgumentNullException("source");
        }

        // After the deep copy, the entrance, its door frame and its leaves each get a fresh
        // ObjectId, and each matching reference id is set to the new value so the clone never
        // shares ids with the source.
        Entrance clone = source.DeepCopy();
        clone.Id = ObjectId.GenerateNewId().ToString();

        if (clone.DoorFrame != null)
        {
            clone.DoorFrame.Id = ObjectId.GenerateNewId().ToString();
            clone.DoorFrameId = clone.DoorFrame.Id;
            clone.DoorFrame.Hand = FlipHand(clone.DoorFrame.Hand);
            clone.DoorFrame.ActiveLeaf = FlipActiveLeaf(clone.DoorFrame.ActiveLeaf);
            (clone.DoorFrame.GlassBiteLeft, clone.DoorFrame.GlassBiteRight) =
                (clone.DoorFrame.GlassBiteRight, clone.DoorFrame.GlassBiteLeft);
            (clone.DoorFrame.TransomStopIdLeft, clone.DoorFrame.TransomStopIdRight) =
                (clone.DoorFrame.TransomStopIdRight, clone.DoorFrame.TransomStopIdLeft);
            (clone.DoorFrame.CaulkBetweenSubFrameLeft, clone.DoorFrame.CaulkBetweenSubFrameRight) =
                (clone.DoorFrame.CaulkBetweenSubFrameRight, clone.DoorFrame.CaulkBetweenSubFrameLeft);
            if (clone.DoorFrame.Assemblies != null)
            {
                foreach (DoorFrameAssembly assembly in clone.DoorFrame.Assemblies)
                {
                    // Receptor types that name a side or an edge are swapped with their
                    // counterpart by SwapAssemblyType. Other types are left as they are.
                    assembly.Type = SwapAssemblyType(assembly.Type);
                }
            }
        }

        // Each leaf flips its own hand, active leaf and widths before the leaves trade positions
        // below.
        FlipLeaf(clone.DoorLeaf1);
        FlipLeaf(clone.DoorLeaf2);
        if (clone.DoorLeaf1 != null)
        {
            clone.DoorLeaf1.Id = ObjectId.GenerateNewId().ToString();
            clone.DoorLeaf1Id = clone.DoorLeaf1.Id;
        }

        if (clone.DoorLeaf2 != null)
        {
            clone.DoorLeaf2.Id = ObjectId.GenerateNewId().ToString();
            clone.DoorLeaf2Id = clone.DoorLeaf2.Id;
        }

        // Swap the leaves so they sit on the correct side after the flip.
        if (clone.DoorLeaf1 != null && clone.DoorLeaf2 != null)
        {
            DoorLeaf temp = clone.DoorLeaf1;
            clone.DoorLeaf1 = clone.DoorLeaf2;
            clone.DoorLeaf2 = temp;

            // The reference ids are swapped together with the leaves, so DoorLeaf1Id still matches
            // DoorLeaf1. With only one leaf present, nothing is swapped.
            string relTemp = clone.DoorLeaf1Id;
            clone.DoorLeaf1Id = clone.DoorLeaf2Id;
            clone.DoorLeaf2Id = relTemp;
        }

        return clone;
    }

    private static void FlipLeaf(DoorLeaf leaf)
    {
        if (leaf == null)
        {
            return;
        }

        leaf.Hand = FlipHand(leaf.Hand);
        leaf.ActiveLeaf = FlipActiveLeaf(leaf.ActiveLeaf);

        // The two widths trade places, so a leaf with left 30 and right 36 ends with left 36 and
        // right 30.
        double rightLeafWidth = leaf.RightLeafWidth;
        double leftLeafWidth = leaf.LeftLeafWidth;
        leaf.LeftLeafWidth = rightLeafWidth;
        leaf.RightLeafWidth = leftLeafWidth;
    }

    /// <summary>
    /// Panels are 1-based: with 4 panels, panel 1 maps to 4 and panel 2 to 3. Applying it twice
    /// gives back the original panel.
    /// </summary>
    internal static int RemapPanel(int panel, int panelCount)
    {
        return panelCount + 1 - panel;
    }

    /// <summary>
    /// Verticals are 0-based boundaries, from 0 to panelCount: with 4 panels, vertical 0 maps to 4
    /// and vertical 1 to 3.
    /// </summary>
    internal static int RemapVertical(int vertical, int panelCount)
    {
        return panelCount - vertical;
    }

    /// <summary>
    /// Reflects across the elevation width: with width 100, x = 25 becomes 75.
    /// </summary>
    internal static double FlipX(double x, double width)
    {
        return width - x;
    }

    /// <summary>
    /// Top and bottom loading curtainwall receptors are also swapped, along with the right/left and
    /// meeting/hooking stile pairs. Applying it twice restores the original type.
    /// </summary>
    internal static AssemblyType SwapAssemblyType(AssemblyType type)
    {
        return type switch
        {
            AssemblyType.TopLoadingCurtainwallReceptor => AssemblyType.BottomLoadingCurtainwallReceptor,
            AssemblyType.BottomLoadingCurtainwallReceptor => AssemblyType.TopLoadingCurtainwallReceptor,
            AssemblyType.NARightReceptor => AssemblyType.NALeftReceptor,
            AssemblyType.NALeftReceptor => AssemblyType.NARightReceptor,
            AssemblyType.AssemblyRightReceptor => AssemblyType.AssemblyLeftReceptor,
            AssemblyType.AssemblyLeftReceptor => AssemblyType.AssemblyRightReceptor,
            AssemblyType.TrimRightReceptor => AssemblyType.TrimLeftReceptor,
            AssemblyType.TrimLeftReceptor => AssemblyType.TrimRightReceptor,
            AssemblyType.MeetingStileEdgeReceptor => AssemblyType.HookingStileEdgeReceptor,
            AssemblyType.HookingStileEdgeReceptor => AssemblyType.MeetingStileEdgeReceptor,
            _ => type,
        };
    }

    private static void MirrorCommand(ElevationCommand command, int panelCount, double width)
    {
        // Cases are tested in order, so a command that matches an earlier case never reaches a
        // later, broader case such as HorizontalCommandBase.
        switch (command)
        {
            case FixedWidthCommand fixedWidth:
                if (fixedWidth.Panels != null)
                {
                    fixedWidth.Panels = RemapPanelList(fixedWidth.Panels, panelCount);
                }
                break;
            case PanelHeightCommand panelHeight:
                if (panelHeight.Panels != null)
                {
                    panelHeight.Panels = RemapPanelList(panelHeight.Panels, panelCount);
                }
                break;
            case BulkheadCommand bulkhead:
                if (bulkhead.PanelList != null)
                {
                    bulkhead.PanelList = RemapPanelList(bulkhead.PanelList, panelCount);
                }

                // 0 means all panels; the range is left as it is.
                if (bulkhead.StartPanel != 0)
                {
                    int mirroredStart = RemapPanel(bulkhead.StartPanel, panelCount);
                    int mirroredEnd = RemapPanel(bulkhead.EndPanel, panelCount);
                    // After the remap the range can come out reversed. With 5 panels, start 2 and
                    // end 3 become 4 and 3, which are then ordered as 3 to 4.
                    NormalizeRange(ref mirroredStart, ref mirroredEnd);
                    bulkhead.StartPanel = mirroredStart;
                    bulkhead.EndPanel = mirroredEnd;
                }
                break;
            case HorizontalCommandBase horizontal:
                if (horizontal.Panels != null)
                {
                    horizontal.Panels = RemapPanelList(horizontal.Panels, panelCount);
                }

                (horizontal.ContinuousHorizontalInterruptsLeftJamb, horizontal.ContinuousHorizontalInterruptsRightJamb) =
                    (horizontal.ContinuousHorizontalInterruptsRightJamb, horizontal.ContinuousHorizontalInterruptsLeftJamb);
                break;
            case EntranceCommand entrance:
                int mirroredEntranceStart = RemapPanel(entrance.StartPanel, panelCount);
                int mirroredEntranceEnd = RemapPanel(entrance.EndPanel, panelCount);
                // The same reversal is handled here by Min and Max. With 6 panels, an entrance on
                // panels 1 to 2 moves to panels 5 to 6.
                entrance.StartPanel = Math.Min(mirroredEntranceStart, mirroredEntranceEnd);
                entrance.EndPanel = Math.Max(mirroredEntranceStart, mirroredEntranceEnd);
                break;
            case GlassCommand glass:
                glass.ColumnIndex = RemapPanel(glass.ColumnIndex, panelCount);
                break;
            case StopAdapterCommand adapter:
                adapter.ColumnIndex = RemapPanel(adapter.ColumnIndex, panelCount);
                break;
            case MergeCommand merge:
                {
                    int mergeStart = RemapPanel(merge.FromPanel, panelCount);
                    int mergeEnd = RemapPanel(merge.ToPanel, panelCount);
                    NormalizeRange(ref mergeStart, ref mergeEnd);
                    merge.FromPanel = mergeStart;
                    merge.ToPanel = mergeEnd;
                    break;
                }
            case OperableWindowCommand operableWindow:
                operableWindow.GlassLocationLabels = RemapGlassLocationLabels(operableWindow.GlassLocationLabels, panelCount);
                break;
            case SpliceCommand splice:
                MirrorSplice(splice, panelCount);
                break;
            case UpdateAssemblyCommand update:
                {
                    // This is decided on the type before the swap. Both loading receptors count as
                    // vertical and swap only with each other, so the choice stays the same after
                    // the swap.
                    bool isVertical = IsVerticalAssembly(update.Type);
                    update.Type = SwapAssemblyType(update.Type);
                    update.X = FlipX(update.X, width);
                    // Vertical assemblies number their column by vertical and others by panel.
                    // With 4 panels, column 1 becomes 3 if vertical or 4 if not.
                    update.MetaColumnNumber = isVertical
                        ? RemapVertical(update.MetaColumnNumber, panelCount)
                        : RemapPanel(update.MetaColumnNumber, panelCount);
                    break;
                }
            case ExcludeCommand exclude:
                MirrorExclude(exclude, panelCount, width);
                break;
            case NewRakeCommand rake:
                MirrorRake(rake, width);
                break;
            case ArchCommand arch:
                MirrorArch(arch, width);
                break;
            default:
                // Any command type not listed above stops the whole mirror instead of being left
                // unmirrored.
                throw new NotSupportedException("ElevationMirror does not handle command type '" + command.GetType().Name + "'.");
        }
    }

    private static void MirrorSplice(SpliceCommand splice, int panelCount)
    {
        if (splice.Type == SpliceType.Horizontal && splice.Selection != null)
        {
            // For horizontal splices, -1 passes through unchanged, and every other entry is
            // remapped as a vertical number.
            splice.Selection = splice.Selection.Select(n => n == -1 ? n : RemapVertical(n, panelCount)).ToList();
        }

        if (splice.RelativeLocations == null)
        {
            return;
        }

        splice.RelativeLocations = splice.RelativeLocations.Select(location =>
        {
            // A panel target is remapped by the panel rule and a vertical target by the vertical
            // rule, and the parameter T is measured from the opposite end. A location at T = 0.25
            // on panel 1 of 4 becomes T = 0.75 on panel 4.
            int mirroredTarget = location.Target == RelativeLocationTarget.Panel
                ? RemapPanel((int)location.TargetNumber, panelCount)
                : RemapVertical((int)location.TargetNumber, panelCount);
            // The record copy keeps every other field of the location as it was.
            return location with { TargetNumber = mirroredTarget, T = 1.0 - location.T };
        }).ToArray();
    }

    private static void MirrorExclude(ExcludeCommand exclude, int panelCount, double width)
    {
        exclude.X = FlipX(exclude.X, width);
        // A receptor run exclusion has only its x reflected, and its number stays unchanged.
        if (string.Equals(exclude.Type, "ReceptorRun", StringComparison.Ordinal))
        {
            return;
        }

        if (string.Equals(exclude.Type, "MetaHorizontal", StringComparison.Ordinal))
        {
            // Meta horizontal exclusions are numbered by panel. All other exclusion types, apart
            // from receptor runs, are numbered by vertical.
            exclude.Number = RemapPanel(exclude.Number, panelCount);
        }
        else
        {
            exclude.Number = RemapVertical(exclude.Number, panelCount);
        }
    }

    private static void MirrorRake(NewRakeCommand rake, double width)
    {
        if (rake.Points != null && rake.Points.Count > 0)
        {
            // The points are reflected and then reversed, so the list still runs from smallest x
            // to largest if it did before. With width 100, (10, a), (60, b) becomes (40, b), (90,
            // a).
            rake.Points = rake.Points.Select(p => Tuple.Create(FlipX(p.Item1, width), p.Item2)).Reverse().ToList();
            rake.StartX = rake.Points[0].Item1;
            rake.EndX = rake.Points[rake.Points.Count - 1].Item1;
            // The point string is built from the points, so it is rebuilt after they change.
            rake.GeneratePointCoordString();
            return;
        }

        double mirroredStart = FlipX(rake.StartX, width);
        double mirroredEnd = FlipX(rake.EndX, width);
        // With no points, only the end x values are reflected and then ordered. With width 100, 20
        // and 70 become 30 and 80.
        rake.StartX = Math.Min(mirroredStart, mirroredEnd);
        rake.EndX = Math.Max(mirroredStart, mirroredEnd);
    }

    private static void MirrorArch(ArchCommand arch, double width)
    {
        if (arch.StartPoint != null)
        {
            arch.StartPoint = FlipPoint(arch.StartPoint, width);
        }

        if (arch.EndPoint != null)
        {
            arch.EndPoint = FlipPoint(arch.EndPoint, width);
        }

        if (arch.MidPoint != null)
        {
            arch.MidPoint = FlipPoint(arch.MidPoint, width);
        }

        // After the reflection, the start point lies to the right of the end point, so the two are
        // swapped back to keep the start on the left.
        if (arch.StartPoint != null && arch.EndPoint != null && arch.StartPoint.Item1 > arch.EndPoint.Item1)
        {
            Tuple<double, double> startPoint = arch.StartPoint;
            arch.StartPoint = arch.EndPoint;
            arch.EndPoint = startPoint;
        }

        // A corner radius changes sides; other arch types have no side and are kept.
        arch.ArchType = arch.ArchType switch
        {
            ArchType.LeftCornerRadius => ArchType.RightCornerRadius,
            ArchType.RightCornerRadius => ArchType.LeftCornerRadius,
            _ => arch.ArchType,
        };
    }

    private static Tuple<double, double> FlipPoint(Tuple<double, double> point, double width)
    {
        return Tuple.Create(FlipX(point.Item1, width), point.Item2);
    }

    private static List<int> RemapPanelList(IEnumerable<int> panels, int panelCount)
    {
        return panels.Select(p => RemapPanel(p, panelCount)).ToList();
    }

    private static List<string> RemapGlassLocationLabels(List<string> labels, int panelCount)
    {
        if (labels == null)
        {
            // A null list comes back as a new empty list, so the command never keeps a null label
            // list after mirroring.
            return new List<string>();
        }

        return labels.Select(label =>
        {
            Match match = GlassLocationLabelRegex.Match(label);
            if (!match.Success)
            {
                // Labels that don't match the pattern are kept exactly as they are.
                return label;
            }

            int panel = int.Parse(match.Groups[1].Value);
            // With 4 panels, "g1#top" becomes "g4#top", and the tail after "#" is kept unchanged.
            return "g" + RemapPanel(panel, panelCount) + "#" + match.Groups[2].Value;
        }).ToList();
    }

    private static void NormalizeRange(ref int start, ref int end)
    {
        if (start > end)
        {
            int swap = end;
            end = start;
            start = swap;
        }
    }

    private static int? SwapLeafIndex(int? index)
    {
        return index switch
        {
            1 => 2,
            2 => 1,
            _ => index,
        };
    }

    private static bool IsVerticalAssembly(AssemblyType type)
    {
        // Only these three types are treated as vertical when UpdateAssembly picks the column
        // number rule.
        return type == AssemblyType.TopLoadingCurtainwallReceptor ||
               type == AssemblyType.BottomLoadingCurtainwallReceptor ||
               type == AssemblyType.CurtainwallMullionReceptor;
    }

    private static Hand FlipHand(Hand hand)
    {
        return hand switch
        {
            Hand.Left => Hand.Right,
            Hand.Right => Hand.Left,
            _ => hand,
        };
    }

    private static ActiveLeaf FlipActiveLeaf(ActiveLeaf activeLeaf)
    {
        return activeLeaf switch
        {
            ActiveLeaf.Left => ActiveLeaf.Right,
            ActiveLeaf.Right => ActiveLeaf.Left,
            _ => activeLeaf,
        };
    }
}
