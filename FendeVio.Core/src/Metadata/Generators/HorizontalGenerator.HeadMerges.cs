/*
 * Merges head horizontals that span several panels of an elevation into single runs, then tidies
 * the horizontals, all by changing the shared _metadata panels, horizontals and verticals. Each
 * merge follows one pattern: gather the head horizontals of the affected panels, give them one
 * HorizontalGroupId, collect and X-sort the panels' top region points, and rebuild back member
 * fragments on one kept horizontal through CreateHeadFragments. Three triggers start a merge:
 * merge commands, up & over entrances whose header reaches the top of the elevation, and verticals
 * whose assembly does not interrupt the head. SortHorizontals keeps the head at the end of each
 * panel's list, which is the slot MergeHeadHorizontals checks for. Alternates and back member runs
 * are then applied per group id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Core.Util;
using devDept.Geometry;

namespace FendeVio.Core.Metadata.Generators
{
    public partial class HorizontalGenerator
    {
        /// <summary>
        /// Handles each MergeCommand only when it targets the head slot of its panel range. The
        /// head horizontals of those panels are replaced with one shared horizontal whose fragments
        /// follow the combined top outline.
        /// </summary>
        private void MergeHeadHorizontals(List<MergeCommand> mergeCommands)
        {
            foreach (var mergeCommand in mergeCommands)
            {
                // Deferred query over the panels numbered FromPanel to ToPanel inclusive. It is
                // enumerated again at each use, including First() and Last() below.
                var panels = _metadata.Panels
                    .Where(p => p.Number >= mergeCommand.FromPanel && p.Number <= mergeCommand.ToPanel);

                // Indexes Panels by FromPanel − 1, so panel numbers are taken as one-based list
                // positions. The last index is where SortHorizontals leaves the head: a panel with
                // 3 horizontals gives 2, so only a command with ToHorizontal 2 is merged.
                var bottomHorizontalIndex = _metadata.Panels[mergeCommand.FromPanel - 1].Horizontals.Count - 1;

                if (mergeCommand.ToHorizontal == bottomHorizontalIndex)
                {
                    // Collects Head and InterlockHead horizontals across all panels in the range,
                    // in panel order and then list order.
                    var headHorizontalsInCommand = panels
                        .SelectMany(h => h.Horizontals)
                        .Where(h => h.Assembly.Type == AssemblyType.Head || h.Assembly.Type == AssemblyType.InterlockHead)
                        .ToList();

                    // A single head needs no merge, so nothing changes unless at least two are
                    // found.
                    if (headHorizontalsInCommand.Count() > 1)
                    {
                        IfContainsTransomHeadSetAssemblyForEach(headHorizontalsInCommand);

                        // Pulls in horizontals in the range that already share the first head's
                        // group id, so an earlier grouping moves into the new group instead of
                        // keeping its old id.
                        var panelsHorizontalsInCommandWithGroupId = panels
                        .SelectMany(h => h.Horizontals)
                        .Where(h => h.HorizontalGroupId == headHorizontalsInCommand.First().HorizontalGroupId && !headHorizontalsInCommand.Contains(h))
                        .ToList();

                        if (panelsHorizontalsInCommandWithGroupId.Any())
                        {
                            headHorizontalsInCommand.AddRange(panelsHorizontalsInCommandWithGroupId);
                        }

                        // A fresh ObjectId string keeps the new group distinct from existing ones.
                        // Every collected horizontal takes it so that the panels can be matched
                        // back below.
                        var groupIdAsString = ObjectId.GenerateNewId().ToString();
                        foreach (var panelHorizontal in headHorizontalsInCommand)
                        {
                            panelHorizontal.HorizontalGroupId = groupIdAsString;
                        }

                        // Top region points of every panel are concatenated; sorting by X makes
                        // them one left-to-right outline before in-between points are thinned.
                        var topPoints = new List<Point3D>();
                        foreach (var panel in panels)
                        {
                            var (topRegionPoints, _) = panel.RegionMinusReceptors.GetTopBottomPoints();
                            topPoints.AddRange(topRegionPoints);
                        }

                        topPoints = topPoints.OrderBy(p => p.X).ToList();
                        GeneratorHelpers.RemoveIntermediatePointsWithSameVector(topPoints);

                        // The first collected head becomes the merged horizontal: its fragments
                        // are cleared and rebuilt from the whole outline, and its start and end
                        // panels span the range.
                        var horizontalToUseInMerge = headHorizontalsInCommand[0];
                        horizontalToUseInMerge.HasMerge = true;
                        horizontalToUseInMerge.HorizontalGroupId = groupIdAsString;
                        horizontalToUseInMerge.StartPanel = panels.First();
                        horizontalToUseInMerge.EndPanel = panels.Last();
                        horizontalToUseInMerge.BackMemberFragments.Clear();
                        horizontalToUseInMerge.BackMemberRevealedFragments.Clear();

                        CreateHeadFragments(topPoints, horizontalToUseInMerge.Assembly, horizontalToUseInMerge);

                        // Each panel's first horizontal with the new group id is swapped for the
                        // merged instance, so afterwards every panel in the range holds the same
                        // object in that slot.
                        foreach (var panel in panels)
                        {
                            var horIndex = panel.Horizontals.FindIndex(h => h.HorizontalGroupId == groupIdAsString);
                            panel.Horizontals[horIndex] = horizontalToUseInMerge;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each up &amp; over entrance whose door header reaches the top of the elevation,
        /// excludes the verticals under the door frame and gives the door header horizontals of the
        /// covered panels one group and one set of fragments.
        /// </summary>
        private void MergeHeadHorizontalsAboveAnUpAndOver()
        {
            // Precondition: the elevation region must exist, because its highest Y decides which
            // entrances qualify.
            if (_metadata.ElevationMinusCaulkRegion == null)
            {
                throw new InvalidOperationException("_metadata.ElevationMinusCaulkRegion must be set before calling this function.");
            }

            foreach (var entrance in _metadata.Entrances.Where(e => e.Type == AssemblyType.UpAndOver))
            {
                var doorFrameHead = _sharedGenerator.GetDefaultDoorFrameAssemblyByType(entrance.DoorFrame, AssemblyType.DoorHeader);
                // Frame height plus header profile is compared with the region's maximum Y within
                // tolerance. For example, a frame of 84 with a header profile of 4 qualifies only
                // when the region tops out at about 88.
                if (MathEx.AreApproximatelySame(entrance.DoorFrame.Height + doorFrameHead.Profile, _metadata.ElevationMinusCaulkRegion.GetMaxY()))
                {
                    // Panels with a set X that lie wholly between the entrance's X and X + Width.
                    var panels = _metadata.Panels.Where(p => p.X != null && p.X >= entrance.X && p.MaxX <= (entrance.X + entrance.Width));
                    // Remove the vertical jamb and vertical mullions
                    foreach (var vertical in _metadata.Verticals.Where(v => v.X >= entrance.X && v.MaxX <= (entrance.X + entrance.DoorFrame.Width)))
                    {
                        // The right bound here is X + DoorFrame.Width. Excluded verticals stay in
                        // _metadata.Verticals with IsExcluded set.
                        vertical.IsExcluded = true;
                    }

                    // Gathers DoorHeader horizontals plus InterlockHead, not Head as the other
                    // merges do.
                    var headHorizontalsInCommand = panels
                        .SelectMany(h => h.Horizontals)
                        .Where(h => h.Assembly.Type == AssemblyType.DoorHeader || h.Assembly.Type == AssemblyType.InterlockHead)
                        .ToList();

                    if (headHorizontalsInCommand.Count() > 1)
                    {
                        var groupIdAsString = ObjectId.GenerateNewId().ToString();

                        var topPoints = new List<Point3D>();

                        // A panel without RegionMinusReceptors stops the whole generation, since
                        // its top points are needed for the outline.
                        foreach (var panel in panels)
                        {
                            if (panel.RegionMinusReceptors == null)
                            {
                                throw new InvalidOperationException($"panel.RegionMinusReceptors was not set for panel #{panel.Number}.");
                            }

                            var (topRegionPoints, _) = panel.RegionMinusReceptors.GetTopBottomPoints();
                            topPoints.AddRange(topRegionPoints);
                        }

                        topPoints = topPoints.OrderBy(p => p.X).ToList();
                        GeneratorHelpers.RemoveIntermediatePointsWithSameVector(topPoints);

                        // Every gathered horizontal is marked as merged and as spanning the full
                        // panel range, and its fragments are cleared before one set is rebuilt.
                        foreach (var panelHorizontal in headHorizontalsInCommand)
                        {
                            panelHorizontal.HasMerge = true;
                            panelHorizontal.HorizontalGroupId = groupIdAsString;
                            panelHorizontal.StartPanel = panels.First();
                            panelHorizontal.EndPanel = panels.Last();
                            panelHorizontal.BackMemberFragments.Clear();
                            panelHorizontal.BackMemberRevealedFragments.Clear();
                        }

                        if (headHorizontalsInCommand.Count == 0)
                        {
                            throw new MetadataException("No horizontals found in panel with an up & over entrance, but at least 1 is expected.");
                        }

                        // Only the first horizontal gets fragments built; it must have an assembly
                        // because CreateHeadFragments is given it.
                        var horizontalToKeep = headHorizontalsInCommand.First();
                        if (horizontalToKeep.Assembly == null)
                        {
                            throw new MetadataException("Expected assembly to be defined on first horizontal in panel with an up & over entrance.");
                        }

                        CreateHeadFragments(topPoints, horizontalToKeep.Assembly, horizontalToKeep);

                        // The remaining horizontals get the kept horizontal's fragments added to
                        // their cleared lists. Each panel here keeps its own horizontal object
                        // rather than receiving one shared instance.
                        for (int i = 1; i < headHorizontalsInCommand.Count; i++)
                        {
                            var horizontalToUpdate = headHorizontalsInCommand[i];

                            horizontalToUpdate.BackMemberFragments.AddRange(horizontalToKeep.BackMemberFragments);
                            horizontalToUpdate.BackMemberRevealedFragments.AddRange(horizontalToKeep.BackMemberRevealedFragments);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the head across each vertical whose assembly is flagged DoesNotInterruptHead.
        /// Depending on panel widths and top heights, it either extends one side's head past the
        /// vertical or merges the heads of the neighbouring panels and shortens the verticals
        /// beneath.
        /// </summary>
        private void MergeHeadHorizontalsWhereVerticalDoesNotInterruptHead()
        {
            // Without a framing system there are no assembly flags to consult, so nothing is done.
            if (_framingSystem == null)
            {
                return;
            }
            // Ids of vertical assemblies in the framing system that do not interrupt the head. The
            // query is deferred and runs again for each Contains check.
            var verticalAssembliesThatShouldNotInterruptHead = _framingSystem.Assemblies
                .OfType<VerticalAssembly>()
                .Where(a => a.DoesNotInterruptHead)
                .Select(a => a.Id);

            foreach (var vertical in _metadata.Verticals.Where(v => verticalAssembliesThatShouldNotInterruptHead.Contains(v.AssemblyId)))
            {
                var leftPanel = vertical.GetLeftPanel(_metadata);
                var rightPanel = vertical.GetRightPanel(_metadata);

                // A vertical with a panel on only one side is skipped.
                if (leftPanel != null && rightPanel != null)
                {
                    // These lists start with the two neighbours and the vertical itself; the
                    // zero-width check may add one more panel and vertical.
                    var panelsToMerge = new List<MetaPanel>() { leftPanel, rightPanel };
                    var verticalsToShorten = new List<MetaVertical>() { vertical };

                    var pathTaken = LeftOrRightPanelIsZeroWidthCase(vertical, leftPanel, rightPanel, panelsToMerge, verticalsToShorten);

                    if (!pathTaken)
                    {
                        // Tops count as aligned when they match within tolerance, or when the left
                        // panel lists the right panel's number among its rake command indexes.
                        var leftRightPanelTopBreaks =
                            MathEx.AreApproximatelySame(leftPanel.TopY, rightPanel.TopY) ||
                            leftPanel.RakeCommandIndexes.Any(p => p == rightPanel.Number);

                        // When the tops differ and the right panel is lower, the left panel's head
                        // is extended right over the vertical, but only where wall jambs do not
                        // interrupt the head. Otherwise nothing happens for this vertical.
                        if (!leftRightPanelTopBreaks && rightPanel.TopY < leftPanel.TopY)
                        {
                            if (!_framingSystem.WallJambsInterruptHead)
                            {
                                AdjustmentGenerator.ExtendHorizontalRight(vertical, leftPanel.GetHorizontalRepresentingHead(), _metadata);
                            }
                        }
                        else if (!leftRightPanelTopBreaks && rightPanel.TopY > leftPanel.TopY)
                        {
                            if (!_framingSystem.WallJambsInterruptHead)
                            {
                                AdjustmentGenerator.ExtendHorizontalLeft(vertical, rightPanel.GetHorizontalRepresentingHead(), _metadata);
                            }
                        }
                        else
                        {
                            // With aligned tops, the head horizontals of every panel in
                            // panelsToMerge are merged.
                            var headHorizontalsInCommand = panelsToMerge
                                .SelectMany(h => h.Horizontals)
                                .Where(h => h.Assembly.Type == AssemblyType.Head || h.Assembly.Type == AssemblyType.InterlockHead)
                                .ToList();

                            if (headHorizontalsInCommand.Count() != 0)
                            {
                                IfContainsTransomHeadSetAssemblyForEach(headHorizontalsInCommand);

                                var firstHorizontal = headHorizontalsInCommand.First();
                                var lastHorizontal = headHorizontalsInCommand.Last();

                                // An existing group id on the first horizontal is reused;
                                // otherwise a new one is assigned to it. Only the first and last
                                // horizontals are given this id here.
                                var groupIdAsString = firstHorizontal.HorizontalGroupId ?? (firstHorizontal.HorizontalGroupId = ObjectId.GenerateNewId().ToString());
                                lastHorizontal.HorizontalGroupId = groupIdAsString;

                                // Panels are taken from the first horizontal's start panel to the
                                // last horizontal's end panel, so a range that an earlier merge
                                // already widened is included.
                                var panelsIncluded = _metadata.Panels.Where(p => p.Number >= firstHorizontal.StartPanel.Number && p.Number <= lastHorizontal.EndPanel.Number);
                                var topPoints = new List<Point3D>();

                                // The outline's left end comes from the first horizontal's
                                // existing back member fragments. Revealed fragments come first;
                                // with a continuous head the last left point is used instead of
                                // the first. The right end below mirrors this using right points.
                                Point3D firstBackMemberHorizontalRightMostPoint;
                                if (firstHorizontal.BackMemberRevealedFragments.Count > 0)
                                {
                                    firstBackMemberHorizontalRightMostPoint = firstHorizontal.BackMemberRevealedFragments.FirstOrDefault().LeftPoints.FirstOrDefault();
                                }
                                else if (_framingSystem.HasContinuousHead)
                                {
                                    firstBackMemberHorizontalRightMostPoint = firstHorizontal.BackMemberFragments.FirstOrDefault().LeftPoints.LastOrDefault();
                                }
                                else
                                {
                                    firstBackMemberHorizontalRightMostPoint = firstHorizontal.BackMemberFragments.FirstOrDefault().LeftPoints.FirstOrDefault();
                                }

                                Point3D lastBackMemberHorizontalLeftMostPoint;
                                if (lastHorizontal.BackMemberRevealedFragments.Count > 0)
                                {
                                    lastBackMemberHorizontalLeftMostPoint = lastHorizontal.BackMemberRevealedFragments.LastOrDefault().RightPoints.FirstOrDefault();
                                }
                                else if (_framingSystem.HasContinuousHead)
                                {
                                    lastBackMemberHorizontalLeftMostPoint = lastHorizontal.BackMemberFragments.LastOrDefault().RightPoints.LastOrDefault();
                                }
                                else
                                {
                                    lastBackMemberHorizontalLeftMostPoint = lastHorizontal.BackMemberFragments.LastOrDefault().RightPoints.FirstOrDefault();
                                }

                                // Either end point may be null and is then left out. Both are
                                // added before the panels' top points, and the X sort puts them in
                                // place.
                                if (lastBackMemberHorizontalLeftMostPoint != null)
                                {
                                    topPoints.Add(lastBackMemberHorizontalLeftMostPoint);
                                }

                                if (firstBackMemberHorizontalRightMostPoint != null)
                                {
                                    topPoints.Add(firstBackMemberHorizontalRightMostPoint);
                                }

                                foreach (var panelIncluded in panelsIncluded)
                                {
                                    // Item1 of GetTopBottomPoints is the top point list, matching
                                    // the tuple deconstruction used in the other merges.
                                    topPoints.AddRange(panelIncluded.RegionMinusReceptors.GetTopBottomPoints().Item1);
                                }

                                topPoints = topPoints.OrderBy(p => p.X).ToList();
                                GeneratorHelpers.RemoveIntermediatePointsWithSameVector(topPoints);

                                // Remove overlapping points
                                for (int i = 0; i < topPoints.Count; i++)
                                {
                                    // Each point is compared only with the next one; removing that
                                    // point shifts the list so the following point takes its
                                    // index. For example, points at X 10, 10, 20 with equal Y
                                    // become 10, 20.
                                    var pointToCheck = topPoints[i];
                                    var nextPointToCheck = i + 1 < topPoints.Count ? topPoints[i + 1] : null;
                                    if (nextPointToCheck != null && MathEx.AreApproximatelySame(pointToCheck.X, nextPointToCheck.X) && MathEx.AreApproximatelySame(pointToCheck.Y, nextPointToCheck.Y))
                                    {
                                        topPoints.RemoveAt(i + 1);
                                    }
                                }

                                // Same range as panelsIncluded but without zero-width panels,
                                // which keep their own horizontals.
                                var surroundingPanels = _metadata.Panels.Where(p => p.Number >= firstHorizontal.StartPanel.Number && p.Number <= lastHorizontal.EndPanel.Number && p.Width != 0);
                                // The first horizontal becomes the merged one: it gets fresh
                                // fragment lists, its X moves to its start panel, and EndPanel
                                // becomes the last panel being merged.
                                firstHorizontal.HasMerge = true;
                                firstHorizontal.BackMemberFragments = new List<MetaHorizontalFragment>();
                                firstHorizontal.BackMemberRevealedFragments = new List<MetaHorizontalFragment>();
                                firstHorizontal.X = firstHorizontal.StartPanel.X;
                                firstHorizontal.EndPanel = panelsToMerge.Last();

                                CreateHeadFragments(topPoints, firstHorizontal.Assembly, firstHorizontal);

                                // In every non-zero-width panel in the range, the first horizontal
                                // with the group id is replaced by the merged instance.
                                foreach (var p in surroundingPanels)
                                {
                                    var horIndex = p.Horizontals.FindIndex(h => h.HorizontalGroupId == groupIdAsString);
                                    p.Horizontals[horIndex] = firstHorizontal;
                                }

                                // Each new back member fragment shortens the vertical being
                                // crossed and any adjacent vertical added by the zero-width case.
                                foreach (var fragment in firstHorizontal.BackMemberFragments)
                                {
                                    AdjustmentGenerator.ShortenVerticals(verticalsToShorten, fragment, _metadata, AssemblyType.Vertical);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a zero-width panel beside the vertical, checking the left side first and the
        /// right side only when the left panel has width. Returns true when it extended a head,
        /// which tells the caller to skip its own merge. A false return may still have added a
        /// panel and a vertical to the lists.
        /// </summary>
        private bool LeftOrRightPanelIsZeroWidthCase(MetaVertical vertical, MetaPanel leftPanel, MetaPanel rightPanel, List<MetaPanel> panelsToMerge, List<MetaVertical> verticalsToShorten)
        {
            var pathTaken = false;
            if (leftPanel.Width == 0)
            {
                // Looks up the vertical numbered one below the zero-width panel's number, and the
                // panel to its left. For example, a zero-width panel #3 looks up vertical #2.
                var adjacentVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == leftPanel.Number - 1);
                var panelAdjacentToLeftZeroWidthPanel = adjacentVertical?.GetLeftPanel(_metadata);

                if (adjacentVertical != null && panelAdjacentToLeftZeroWidthPanel != null)
                {
                    var adjacentVerticalAssembly = adjacentVertical.Assembly as VerticalAssembly;

                    // If that vertical does not interrupt the head either, the merge reaches one
                    // panel further left, and that vertical is shortened too.
                    if (adjacentVerticalAssembly?.DoesNotInterruptHead == true)
                    {
                        panelsToMerge.Insert(0, panelAdjacentToLeftZeroWidthPanel);
                        verticalsToShorten.Add(adjacentVertical);
                    }
                    else if (adjacentVertical.Assembly?.Type == AssemblyType.LeftJamb && !_framingSystem.WallJambsInterruptHead)
                    {
                        // A left jamb beside the zero-width panel, with wall jambs not
                        // interrupting the head, extends the right panel's head leftward instead
                        // of merging.
                        AdjustmentGenerator.ExtendHorizontalLeft(vertical, rightPanel.GetHorizontalRepresentingHead(), _metadata);
                        pathTaken = true;
                    }
                }
                else if (adjacentVertical?.Assembly?.Type == AssemblyType.LeftJamb && _framingSystem.WallJambsInterruptHead)
                {
                    // With no panel beyond the zero-width one, a left jamb still extends the head,
                    // but here only when wall jambs do interrupt the head.
                    AdjustmentGenerator.ExtendHorizontalLeft(vertical, rightPanel.GetHorizontalRepresentingHead(), _metadata);
                    pathTaken = true;
                }
            }
            else if (rightPanel.Width == 0)
            {
                // Mirror of the left case: the vertical numbered the same as the zero-width right
                // panel, and the panel to its right.
                var adjacentVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == rightPanel.Number);
                var panelAdjacentToRightZeroWidthPanel = adjacentVertical?.GetRightPanel(_metadata);

                if (adjacentVertical != null && panelAdjacentToRightZeroWidthPanel != null)
                {
                    var adjacentVerticalAssembly = adjacentVertical.Assembly as VerticalAssembly;
                    if (adjacentVerticalAssembly?.DoesNotInterruptHead == true)
                    {
                        panelsToMerge.Add(panelAdjacentToRightZeroWidthPanel);
                        verticalsToShorten.Add(adjacentVertical);
                    }
                    else if (adjacentVertical.Assembly?.Type == AssemblyType.RightJamb && !_framingSystem.WallJambsInterruptHead)
                    {
                        AdjustmentGenerator.ExtendHorizontalRight(vertical, leftPanel.GetHorizontalRepresentingHead(), _metadata);
                        pathTaken = true;
                    }
                }
                else if (adjacentVertical?.Assembly?.Type == AssemblyType.RightJamb && _framingSystem.WallJambsInterruptHead)
                {
                    AdjustmentGenerator.ExtendHorizontalRight(vertical, leftPanel.GetHorizontalRepresentingHead(), _metadata);
                    pathTaken = true;
                }
            }

            return pathTaken;
        }

        /// <summary>
        /// Ensures the one of the panels head horizontals is always the last horizontal in the 
        /// collection given that no other horizontal shares that position.
        /// </summary>
        private void SortHorizontals()
        {
            // panelHorizontals and panel.Horizontals are the same list, so the sort is seen
            // through both.
            foreach (var panel in _metadata.Panels)
            {
                var panelHorizontals = panel.Horizontals;

                // Orders by Y ascending. List.Sort is not stable, so horizontals with equal Y may
                // end up in any order, which is why the head is moved explicitly afterwards.
                panel.Horizontals.Sort((h1, h2) => h1.Y.CompareTo(h2.Y));
                // Only the first Head or InterlockHead found is moved. For example, Ys 0, 96
                // (head), 96 may sort with the head in the middle; it is then moved to the end.
                var head = panel.Horizontals.FirstOrDefault(h => h.Assembly.Type == AssemblyType.Head || h.Assembly.Type == AssemblyType.InterlockHead);
                if (head != null)
                {
                    var headIndex = panelHorizontals.IndexOf(head);
                    if (headIndex != panelHorizontals.Count - 1)
                    {
                        // Remove and re-insert assembly at end of horizontals list.
                        panelHorizontals.RemoveAt(headIndex);
                        // Inserting at Count appends, so the head ends up last.
                        panelHorizontals.Insert(panelHorizontals.Count, head);
                    }
                }
            }
        }

        /// <summary>
        /// Applies ExtentionMember update commands. The selected assembly replaces the assembly on
        /// every horizontal, in any panel, that shares the targeted horizontal's group id, and
        /// marks each one as alternated.
        /// </summary>
        private void SetIntermediateHorizontalAlternates()
        {
            var alternateCommands = _elevation.Commands.OfType<UpdateAssemblyCommand>()?.Where(c => c.Type == AssemblyType.ExtentionMember);

            foreach (UpdateAssemblyCommand command in alternateCommands)
            {
                // Commands without a horizontal index are skipped.
                if (command.HorizontalIndex != null)
                {
                    var panel = _metadata.Panels.FirstOrDefault(p => p.Number == command.MetaColumnNumber);

                    var horizontalIndex = command.HorizontalIndex.Value;

                    // At least one horizontal must follow the index, so the last horizontal (the
                    // head after SortHorizontals) is never alternated. For example, with 3
                    // horizontals only indexes 0 and 1 pass.
                    if (panel.Horizontals.Count > horizontalIndex + 1)
                    {
                        var horizontal = panel.Horizontals[horizontalIndex];
                        var horizontalsGrouped = _metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.HorizontalGroupId == horizontal.HorizontalGroupId);

                        // The assembly must match both the command's id and the ExtentionMember
                        // type; if none matches, the command has no effect.
                        var selectedAssembly = _framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.ExtentionMember && a.Id == command.AssemblyId);

                        if (selectedAssembly != null)
                        {
                            foreach (MetaHorizontal h in horizontalsGrouped)
                            {
                                h.Assembly = selectedAssembly;
                                h.IsAlternated = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls UpdateBackMemberRun once per group id, using the first horizontal met for each
        /// group.
        /// </summary>
        private void CreateBackMemberRuns()
        {
            // A merged horizontal stored in several panels, or several horizontals sharing a
            // group, yields a single call. ToList fixes the set before any call runs, so the
            // panels' lists are not being enumerated during the updates.
            foreach (var horizontal in _metadata.Panels
                .SelectMany(p => p.Horizontals)
                .GroupBy(h => h.HorizontalGroupId)
                .Select(g => g.First())
                .ToList())
            {
                UpdateBackMemberRun(horizontal, _metadata);
            }
        }
    }
}
