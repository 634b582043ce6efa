using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using MongoDB.Bson;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// The steps of <see cref="DefineHorizontals"/> that validate merges, give merged intermediate
    /// horizontals one group, shape fragments against the head and rakes, number the rows and
    /// build back-member runs.
    /// </summary>
    public partial class HorizontalGenerator
    {
        /// <summary>
        /// The elevation's merge commands that still fit the metadata, as copies. A merge joins
        /// the lite between horizontal FromHorizontal (below) and ToHorizontal (above) across
        /// panels FromPanel..ToPanel; horizontal indexes count from the sill (0) up to the head
        /// (last). A command whose panels are gone (E006), whose panels lack those horizontals
        /// (E007) or whose horizontals differ in height or profile between panels (E004) is
        /// reported and left out.
        /// </summary>
        private List<MergeCommand> ValidateAndReturnMergeCommands(Elevation elevation, ElevationMetadata metadata)
        {
            var valid = new List<MergeCommand>();
            foreach (var command in elevation.Commands.OfType<MergeCommand>())
            {
                var mergeCommand = (MergeCommand)command.Clone();
                var panels = metadata.Panels.Where(p => p.Number >= mergeCommand.FromPanel && p.Number <= mergeCommand.ToPanel).ToList();

                if (mergeCommand.FromPanel < 1 || mergeCommand.ToPanel > metadata.Panels.Count || mergeCommand.FromPanel > mergeCommand.ToPanel)
                {
                    mergeCommand.IsValid = false;
                    metadata.AddElevationError(elevation.Id, "E006", ErrorSeverity.Warning, mergeCommand.FromPanel, mergeCommand.ToPanel);
                    metadata.InvalidCommands.Add(mergeCommand);
                    continue;
                }

                if (mergeCommand.FromHorizontal < 0 || mergeCommand.ToHorizontal <= mergeCommand.FromHorizontal
                    || panels.Any(p => p.Horizontals == null || p.Horizontals.Count <= mergeCommand.ToHorizontal))
                {
                    mergeCommand.IsValid = false;
                    metadata.AddElevationError(elevation.Id, "E007", ErrorSeverity.Warning, mergeCommand.FromPanel);
                    metadata.InvalidCommands.Add(mergeCommand);
                    continue;
                }

                var bottoms = panels.Select(p => p.Horizontals[mergeCommand.FromHorizontal]).ToList();
                var tops = panels.Select(p => p.Horizontals[mergeCommand.ToHorizontal]).ToList();
                if (!AreAligned(bottoms) || !AreAligned(tops))
                {
                    mergeCommand.IsValid = false;
                    metadata.AddElevationError(elevation.Id, "E004", ErrorSeverity.Warning, mergeCommand.FromPanel, mergeCommand.ToPanel);
                    metadata.InvalidCommands.Add(mergeCommand);
                    continue;
                }

                mergeCommand.FromHeight = bottoms[0].Y;
                mergeCommand.ToHeight = tops[0].Y;
                mergeCommand.IsTopMerge = mergeCommand.ToHorizontal == panels[0].Horizontals.Count - 1;
                valid.Add(mergeCommand);
            }
            return valid;
        }

        // Horizontals that can be joined into one: the same profile at the same height.
        private static bool AreAligned(List<MetaHorizontal> horizontals)
        {
            var first = horizontals[0];
            return horizontals.All(h => h.Profile.AreApproximatelySame(first.Profile) && h.Y.AreApproximatelySame(first.Y));
        }

        // Heads and sills (and the top and bottom members standing in for them) are merged by
        // their own steps; everything else between them is an intermediate horizontal.
        private static bool IsIntermediate(MetaHorizontal horizontal)
        {
            var type = horizontal.Assembly?.Type;
            return !horizontal.IsDoorHeader
                && type != AssemblyType.Head && type != AssemblyType.InterlockHead
                && type != AssemblyType.Sill && type != AssemblyType.Top && type != AssemblyType.Bottom;
        }

        /// <summary>
        /// The intermediate horizontals a merge joins (the lite's bottom and top horizontals, when
        /// they are intermediates) take one group id, so their fragments are made as one
        /// continuous member.
        /// </summary>
        private void AssignHorizontalGroupIdsToIntermediateHorizontals(List<MergeCommand> mergeCommands)
        {
            foreach (var mergeCommand in mergeCommands)
            {
                var panels = _metadata.Panels.Where(p => p.Number >= mergeCommand.FromPanel && p.Number <= mergeCommand.ToPanel).ToList();

                foreach (var index in new[] { mergeCommand.FromHorizontal, mergeCommand.ToHorizontal }.Distinct())
                {
                    var horizontals = panels
                        .Where(p => index < p.Horizontals.Count)
                        .Select(p => p.Horizontals[index])
                        .Where(IsIntermediate)
                        .Distinct()
                        .ToList();

                    if (horizontals.Count < 2)
                        continue;

                    // Horizontals already grouped with any of these move to the new group too.
                    var oldGroupIds = horizontals.Select(h => h.HorizontalGroupId).Where(id => id != null).ToHashSet();
                    var grouped = _metadata.Panels.SelectMany(p => p.Horizontals).Where(h => oldGroupIds.Contains(h.HorizontalGroupId));
                    var groupId = ObjectId.GenerateNewId().ToString();
                    foreach (var horizontal in horizontals.Concat(grouped).Distinct().ToList())
                    {
                        horizontal.HorizontalGroupId = groupId;
                        horizontal.HasMerge = true;
                    }
                }
            }
        }

        /// <summary>
        /// Where the head slopes down (under a rake) into an intermediate horizontal, the
        /// horizontal's fragments lose the part the head covers; a fragment covered entirely is
        /// dropped.
        /// </summary>
        private void ShapeHorizontalFragmentsIntersectingHead()
        {
            var horizontals = _metadata.Panels.SelectMany(p => p.Horizontals).Distinct().ToList();
            var headRegions = horizontals
                .Where(h => h.Assembly?.Type == AssemblyType.Head || h.Assembly?.Type == AssemblyType.InterlockHead)
                .SelectMany(h => h.BackMemberFragments)
                .Select(f => f.Region)
                .Where(r => r != null)
                .ToList();

            if (headRegions.Count == 0)
                return;

            foreach (var horizontal in horizontals.Where(IsIntermediate))
            {
                for (var i = horizontal.BackMemberFragments.Count - 1; i >= 0; i--)
                {
                    var fragment = horizontal.BackMemberFragments[i];
                    if (fragment.Region == null)
                        continue;

                    var shaped = fragment.Region;
                    var changed = false;
                    foreach (var headRegion in headRegions)
                    {
                        if (!Region.Intersection(shaped, headRegion).Any())
                            continue;

                        changed = true;
                        var difference = Region.Difference(shaped, headRegion);
                        if (difference.Length == 0)
                        {
                            shaped = null;
                            break;
                        }
                        // The largest piece is kept: the member is cut back to where the head
                        // meets it.
                        shaped = difference.OrderByDescending(r => r.GetArea()).First();
                    }

                    if (!changed)
                        continue;

                    if (shaped == null)
                        horizontal.BackMemberFragments.RemoveAt(i);
                    else
                        horizontal.BackMemberFragments[i] = new MetaHorizontalFragment(shaped, fragment.Direction, horizontal, fragment.TrianglePointDirection);
                }
            }
        }

        /// <summary>
        /// An intermediate horizontal left entirely above a rake, outside the elevation, is
        /// taken off its panels.
        /// </summary>
        private void ClearIntermediateHorizontalsFloatingInRakedSpace()
        {
            if (_metadata.Rakes.Count == 0 || _metadata.ElevationRegion == null)
                return;

            foreach (var panel in _metadata.Panels)
            {
                panel.Horizontals.RemoveAll(h => IsIntermediate(h)
                    && h.BackMemberFragments.Count > 0
                    && h.BackMemberFragments.All(f => f.Region == null || !Region.Intersection(f.Region, _metadata.ElevationRegion).Any()));
            }
        }

        /// <summary>Each horizontal takes the index of its row, counted from the bottom (0).</summary>
        private void AssignRowNumbers()
        {
            foreach (var row in _metadata.HorizontalRows)
            {
                foreach (var horizontal in row.Horizontals)
                {
                    horizontal.RowNumber = row.RowIndex;
                }
            }
        }

        /// <summary>
        /// The back-member run of a horizontal's group: the region its back-member fragments
        /// cover together (the largest piece, when they do not all touch), shared by every
        /// horizontal of the group. Without fragments the group has no run.
        /// </summary>
        internal static void UpdateBackMemberRun(MetaHorizontal horizontal, ElevationMetadata metadata)
        {
            var group = horizontal.HorizontalGroupId == null
                ? new List<MetaHorizontal> { horizontal }
                : metadata.Panels.SelectMany(p => p.Horizontals)
                    .Where(h => h.HorizontalGroupId == horizontal.HorizontalGroupId)
                    .Append(horizontal)
                    .Distinct()
                    .ToList();

            var regions = group.SelectMany(h => h.BackMemberFragments).Select(f => f.Region).Where(r => r != null).ToList();
            MullionRun run = null;
            if (regions.Count > 0)
            {
                var pieces = new List<Region> { (Region)regions[0].Clone() };
                foreach (var region in regions.Skip(1))
                {
                    var merged = false;
                    for (var i = 0; i < pieces.Count && !merged; i++)
                    {
                        var union = Region.Union(pieces[i], region);
                        if (union.Length == 1)
                        {
                            pieces[i] = union[0];
                            merged = true;
                        }
                    }
                    if (!merged)
                        pieces.Add((Region)region.Clone());
                }
                run = new MullionRun(pieces.OrderByDescending(r => r.GetArea()).First());
            }

            foreach (var h in group)
            {
                h.BackMemberRun = run;
            }
        }
    }
}
