/*
 * Builds, places and merges the horizontal members of an elevation's panels, mostly sills, by
 * editing the panels and verticals held in _metadata. DefineHorizontalFragment turns each
 * HorizontalGroupId into fragments. CreatePunchedOpeningHorizontals adds door and transom header
 * members to the first panel. MergeSillHorizontals applies sill merge commands over panel ranges.
 * MergeSillHorizontalsWhereVerticalDoesNotInterruptSill either extends a sill across a vertical or
 * joins the sills on both sides, using LeftOrRightPanelIsZeroWidthSillCase for zero-width panels.
 * HorizontalGroupId is the shared key: merges give several horizontals one id, and a group with
 * more than one member is built as one continuous fragment.
 */
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using devDept.Geometry;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Extensions;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public partial class HorizontalGenerator
    {
        /// <summary>
        /// For every HorizontalGroupId across all panels, orders that group's horizontals by X and
        /// creates one fragment set per group. A group with one horizontal gets a single-panel
        /// fragment and a larger group gets a continuous one. Horizontals with a null id fall into
        /// one shared group, because GroupBy accepts null as a key.
        /// </summary>
        private void DefineHorizontalFragment()
        {
            // ToList takes the groups as a snapshot of the panels' horizontals before any fragment
            // is created.
            foreach (var group in _metadata.Panels.SelectMany(p => p.Horizontals).GroupBy(h => h.HorizontalGroupId).ToList())
            {
                var horizontalsSortedLeftToRight = group.OrderBy(h => h.X);

                //group sequential horizontal e.g. in the case of an elevation with two doors or one
                //door inside an oculus the horizontals in between must be grouped into a continuous horizontal.
                //We can skip the first and always collapse into the first.
                List<MetaHorizontal> horizontalsSortedLeftToRightWithMergeConsideration = new List<MetaHorizontal>();
                // GroupBy only yields groups with at least one member, so First cannot fail here.
                // The leftmost horizontal is always kept.
                var previousHorizontal = horizontalsSortedLeftToRight.First();
                horizontalsSortedLeftToRightWithMergeConsideration.Add(previousHorizontal);


                // Each later horizontal is appended in turn, so the list ends up holding the whole
                // group sorted by X.
                for (int i = 1; i < horizontalsSortedLeftToRight.Count(); i++)
                {
                    var currentHorizontal = horizontalsSortedLeftToRight.ElementAt(i);
                    var previousPanel = _metadata.Panels.FirstOrDefault(p => p.Horizontals.Contains(previousHorizontal));
                    var currentPanel = _metadata.Panels.FirstOrDefault(p => p.Horizontals.Contains(currentHorizontal));
                    horizontalsSortedLeftToRightWithMergeConsideration.Add(currentHorizontal);
                    previousHorizontal = currentHorizontal;
                }

                // Every element already shares the outer group's id, so this regrouping yields
                // that same set once. The branch therefore depends only on how many horizontals
                // share the id.
                foreach (var horizontalGroup in horizontalsSortedLeftToRightWithMergeConsideration.GroupBy(h => h.HorizontalGroupId).ToList())
                {
                    if (horizontalGroup.Count() == 1)
                    {
                        CreateFragmentForSinglePanelHorizontal(horizontalGroup.First());
                    }
                    else
                    {
                        CreateFragmentForContinuousHorizontal(horizontalGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a door header and, for a transom elevation, a transom header to the first panel,
        /// each spanning that panel's full width. Each gets a fresh group id, so
        /// DefineHorizontalFragment treats it as a single-panel horizontal. Throws when there is no
        /// entrance, since both assemblies come from the entrance's system and start panel.
        /// </summary>
        private void CreatePunchedOpeningHorizontals()
        {
            var entrance = _metadata.Entrances.FirstOrDefault();
            if (entrance == null)
            {
                throw new InvalidOperationException("Punched opening requires at least one Entrance but no metadata found for an entrance.");
            }
            // The first panel in _metadata.Panels is taken as the door frame panel; both headers
            // take its X, Width and Number.
            var doorFramePanel = _metadata.Panels.FirstOrDefault();

            // The header is only created when the system's DoorFrame is a DoorFrame. Y and MaxY
            // both equal the frame height, so a height of 84 places the header at 84.
            if (entrance.System.DoorFrame is DoorFrame df)
            {
                var assy = _sharedGenerator.GetDoorFrameAssembly(entrance.System, AssemblyType.DoorHeader, _elevation, entrance.Command.StartPanel);
                var doorFrameHeight = df.Height;
                // Number uses post-increment, so this header takes the current label number and
                // the next horizontal gets the one after.
                var headerHorizontal = new MetaHorizontal(assy)
                {
                    X = doorFramePanel.X,
                    Y = doorFrameHeight,
                    MaxY = doorFrameHeight,
                    Length = doorFramePanel.Width,
                    IsDoorHeader = true,
                    Entrance = entrance,
                    Number = _labelNumber++,
                    ParentCommandId = "DoorHeaderHorizontal",
                    StartPanelNumber = doorFramePanel.Number,
                    HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                    StartPanel = doorFramePanel,
                    EndPanel = doorFramePanel
                };
                doorFramePanel.Horizontals.Add(headerHorizontal);
            }

            // Runs whether or not a door header was created, and only for the
            // PunchedOpeningWithTransom elevation type.
            if (_elevation.ElevationType == ElevationTypesEnum.PunchedOpeningWithTransom)
            {
                //assemble transom header at panel TopY - Profile - TopCaulkJoint
                var transomHeaderAssembly = _sharedGenerator.GetDoorFrameAssembly(entrance.System, AssemblyType.TransomHeader, _elevation, entrance.Command.StartPanel);
                // For example, TopY 120, Profile 2 and TopCaulkJoint 0.5 give a transom height of
                // 117.5.
                var transomHeight = doorFramePanel.TopY - transomHeaderAssembly.Profile - doorFramePanel.TopCaulkJoint;
                var transomHorizontal = new MetaHorizontal(transomHeaderAssembly)
                {
                    X = doorFramePanel.X,
                    Y = transomHeight,
                    MaxY = transomHeight,
                    Length = doorFramePanel.Width,
                    IsTransomHeader = true,
                    Entrance = entrance,
                    Number = _labelNumber++,
                    ParentCommandId = "TransomHeaderHorizontal",
                    StartPanelNumber = doorFramePanel.Number,
                    HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                    StartPanel = doorFramePanel,
                    EndPanel = doorFramePanel
                };
                doorFramePanel.Horizontals.Add(transomHorizontal);
            }

        }

        /// <summary>
        /// Applies sill merge commands. Each command selects panels whose Number lies in
        /// FromPanel..ToPanel inclusive (2 and 4 select panels 2, 3 and 4). Their sill-level
        /// horizontals then share one new group id, one assembly and one set of fragments. Commands
        /// whose FromHorizontal is not 0 change nothing.
        /// </summary>
        private void MergeSillHorizontals(List<MergeCommand> mergeCommands)
        {
            foreach (var mergeCommand in mergeCommands)
            {
                // Retrieve the panels to merge based on the range of panels specified in the merge command
                var horizontalsToMerge = _metadata.Panels
                    .Where(p => mergeCommand.FromPanel <= p.Number && p.Number <= mergeCommand.ToPanel);

                // Indexing at FromPanel - 1 treats panel numbers as 1-based positions in the list,
                // so FromPanel 0 or one past the list throws.
                var sillMergedHorizontalCount = _metadata.Panels[mergeCommand.FromPanel - 1].Horizontals.Count;


                if (mergeCommand.FromHorizontal == 0) // Check if the merge command is related to sill
                {
                    // Find the sill horizontals within the selection
                    var horizontalsToConsiderAsSill = horizontalsToMerge
                        .Where(p => p.Number >= mergeCommand.FromPanel && p.Number <= mergeCommand.ToPanel)
                        .SelectMany(h => h.Horizontals)
                        .ToList();
                    // Select the first available assembly for the sill
                    var sillAssemblyBase = horizontalsToConsiderAsSill.FirstOrDefault(a => a.Assembly.Type == AssemblyType.Sill)?.Assembly;
                    // The first horizontal of the first panel in range sets the reference height
                    // that the other horizontals are compared with.
                    var horizontalY = horizontalsToConsiderAsSill.First().Y;
                    // A non-sill horizontal at about the same height means the sill line meets
                    // another member at that level, so the merge then runs at that height instead
                    // of along sills only.
                    var nonSillHorizontal = horizontalsToConsiderAsSill.FirstOrDefault(h => h.Assembly.Type != AssemblyType.Sill && h.Y.AreApproximatelySame(horizontalY));
                    if (nonSillHorizontal != null)
                    {
                        var hasSill = horizontalsToConsiderAsSill.Any(h => h.Assembly.Type == AssemblyType.Sill);
                        if (!hasSill)
                        {
                            // With no sill anywhere in range there is nothing to merge, so the
                            // command is skipped.
                            continue;
                        }
                        // Assembly priority in this case is: a door header at that height, then
                        // the first non-sill horizontal; the sill assembly chosen above is
                        // dropped.
                        sillAssemblyBase = nonSillHorizontal.Assembly;
                        // This filter uses exact equality, whereas the check above was
                        // approximate, so horizontals only slightly off horizontalY are left out
                        // of the merge.
                        horizontalsToConsiderAsSill = horizontalsToConsiderAsSill.Where(h => h.Y == horizontalY).ToList();
                        var headerOfWallJoints = horizontalsToConsiderAsSill.FirstOrDefault(h => h.IsDoorHeader);
                        if (headerOfWallJoints != null)
                        {
                            sillAssemblyBase = headerOfWallJoints.Assembly;
                        }
                    }
                    else
                    {
                        // Only sills take part here, and the first sill's assembly becomes the
                        // base.
                        horizontalsToConsiderAsSill = horizontalsToConsiderAsSill.Where(h => h.Assembly.Type == AssemblyType.Sill).ToList();
                        sillAssemblyBase = horizontalsToConsiderAsSill.First().Assembly;
                    }

                    // The first horizontal takes the base assembly even when it is the only one,
                    // so a one-member command still changes its assembly without grouping
                    // anything.
                    horizontalsToConsiderAsSill.First().Assembly = sillAssemblyBase;

                    // Merged geometry is only built when at least two horizontals take part.
                    if (horizontalsToConsiderAsSill.Count > 1)
                    {
                        // Generate a unique identifier for the new group of merged horizontals
                        var horizontalGroupId = ObjectId.GenerateNewId().ToString();
                        // Create a list to hold the 3D points for the new merged horizontal
                        var points = new List<Point3D>();

                        // Determine the end points of the new horizontal (based on the leftmost and rightmost points of the sills)
                        if (nonSillHorizontal != null)
                        {
                            // At a shared level the line runs straight at horizontalY across each
                            // panel. Panels at X 0 and X 40, each 40 wide, give (0,y), (40,y),
                            // (40,y), (80,y) before pruning.
                            foreach (var panel in horizontalsToMerge)
                            {
                                var leftPoint = new Point3D(panel.X, horizontalY);
                                var rightPoint = new Point3D(panel.X + panel.Width, horizontalY);
                                points.AddRange(new[] { leftPoint, rightPoint });
                            }

                        }
                        else
                        {
                            // For sills alone, the line follows the bottom outline of each panel's
                            // region minus receptors, so any steps in the sill bottom are kept.
                            foreach (var panel in horizontalsToMerge)
                            {
                                var region = panel.RegionMinusReceptors;
                                var points2 = RegionExtensions.GetTopBottomPoints(region).bottom;
                                points.AddRange(points2);
                            }

                        }

                        // Points are put in left-to-right order before pruning, because the
                        // pruning compares neighbours.
                        points = points.OrderBy(p => p.X).ToList();
                        // Optimize the point list by removing any intermediate points that have the same X and Y coordinates
                        GeneratorHelpers.RemoveIntermediatePointsWithSameVector(points);
                        // Update the horizontals to be part of the new group
                        foreach (var horizontal in horizontalsToConsiderAsSill)
                        {
                            // Old fragments are cleared before the merged ones are built. Every
                            // member then spans from the first to the last panel in range.
                            horizontal.HasMerge = true;
                            horizontal.HorizontalGroupId = horizontalGroupId;
                            horizontal.StartPanel = horizontalsToMerge.First();
                            horizontal.EndPanel = horizontalsToMerge.Last();
                            horizontal.BackMemberFragments.Clear();
                            horizontal.BackMemberRevealedFragments.Clear();
                        }

                        var firstHorizontal = horizontalsToConsiderAsSill.First();

                        // Fragments are built once, on the first horizontal, from the merged
                        // points and the chosen assembly.
                        CreateSillFragments(points, sillAssemblyBase, firstHorizontal);


                        // The remaining members receive references to the first horizontal's
                        // fragment objects, so all of them share the same merged geometry.
                        for (int i = 1; i < horizontalsToConsiderAsSill.Count; i++)
                        {
                            var horizontalToReplace = horizontalsToConsiderAsSill[i];
                            horizontalToReplace.BackMemberFragments.AddRange(firstHorizontal.BackMemberFragments);
                            horizontalToReplace.BackMemberRevealedFragments.AddRange(firstHorizontal.BackMemberRevealedFragments);
                        }
                    }

                }


            }

        }



        /// <summary>
        /// Key assumption is that if the sill has a vertical interruption the wall joints extend
        /// if the sill does not have a vertical interruption than the wall joints do not extend.
        /// </summary>
        private void MergeSillHorizontalsWhereVerticalDoesNotInterruptSill()
        {
            // Without a framing system no vertical is examined and nothing changes.
            if (_framingSystem == null)
                return;


            // This deferred query is re-evaluated for each vertical tested. Verticals whose
            // assembly name is in it are skipped entirely.
            var verticalAssembliesThatShouldNotInterruptHead = _framingSystem.Assemblies.OfType<VerticalAssembly>().Where(v => v.ShouldVerticalNotInterruptSill).Select(v => v.Name);
            //Iterate through verticals
            foreach (var vertical in _metadata.Verticals.Where(v => !verticalAssembliesThatShouldNotInterruptHead.Contains(v.AssemblyName)))
            {

                var leftPanel = vertical.GetLeftPanel(_metadata);
                var rightPanel = vertical.GetRightPanel(_metadata);
                // Verticals at an elevation end, with a panel missing on one side, and verticals
                // next to entrance panels are left alone.
                if (leftPanel != null && rightPanel != null && !leftPanel.IsPartOfEntrance && !rightPanel.IsPartOfEntrance)
                {
                    // The zero-width check may widen both lists: it can add the panel beyond a
                    // zero-width panel and the vertical on that panel's far side.
                    var panelsToMerge = new List<MetaPanel>() { leftPanel, rightPanel };
                    var verticalsToShorten = new List<MetaVertical>() { vertical };

                    //Do not merge left/right sills on left/right cases where the vertical in question
                    if (LeftOrRightPanelIsZeroWidthSillCase(vertical, leftPanel, rightPanel, panelsToMerge, verticalsToShorten))
                    {
                        // The helper has already extended a sill across this vertical, so no merge
                        // follows.
                        continue;
                    }

                    //If the rightPanel bulkhead is higher than left rule is bayHasWallsAbove is true.
                    if (rightPanel.BulkheadHeight > leftPanel.BulkheadHeight)
                    {
                        // With unequal bulkheads the sills stay separate. When wall jambs do not
                        // interrupt the sill, the left panel's sill is extended rightward across
                        // the vertical.
                        if (!_framingSystem.WallJambsInterruptSill)
                        {
                            AdjustmentGenerator.ExtendHorizontalRight(vertical, leftPanel.Horizontals.FirstOrDefault(h => h.Assembly?.Type == AssemblyType.Sill), _metadata);
                        }
                    }
                    else if (leftPanel.BulkheadHeight > rightPanel.BulkheadHeight)
                    {
                        if (!_framingSystem.WallJambsInterruptSill)
                        {
                            // This mirrors the case above: the right panel's sill is extended
                            // leftward across the vertical.
                            AdjustmentGenerator.ExtendHorizontalLeft(vertical, rightPanel.Horizontals.FirstOrDefault(h => h.Assembly?.Type == AssemblyType.Sill), _metadata);
                        }

                    }
                    else
                    {
                        // Equal bulkheads: the sills of every panel in panelsToMerge are joined,
                        // including a panel added beyond a zero-width one.
                        var sillHorizontallsToMerge = panelsToMerge.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Sill).ToList();
                        if (sillHorizontallsToMerge.Count > 1)
                        {
                            var firstHorizontal = sillHorizontallsToMerge.First();

                            //get the points of the sill in the region
                            //change the Regions to be equivalent to any insersections creates by vertical
                            MetaPanel pl = panelsToMerge.First();
                            MetaPanel pr = panelsToMerge.Last();
                            // The panel swap below puts this same object into the right panel. A
                            // later vertical with that panel on its left therefore finds the
                            // merged sill, keeps its id, and takes its left point from the merged
                            // fragments, so the run grows across several verticals.
                            firstHorizontal.HorizontalGroupId = firstHorizontal.HorizontalGroupId ?? ObjectId.GenerateNewId().ToString();//Ensures it gets assigned only once not once per vertical between them
                            // The last sill joins the first one's group.
                            sillHorizontallsToMerge.Last().HorizontalGroupId = firstHorizontal.HorizontalGroupId;

                            // Zero-width panels are excluded because they have no outline to
                            // contribute.
                            var subPanels = _metadata.Panels.Where(p => p.Number >= pl.Number && p.Number <= pr.Number && p.Width != 0);
                            var points = new List<Point3D>();

                            Point3D leftPoint;
                            Point3D rightPoint;

                            // Left end point source: a revealed fragment's last left point is
                            // preferred. Without one, a continuous sill uses the first left point
                            // of the first back member fragment, and any other sill uses the last
                            // left point.
                            if (firstHorizontal.BackMemberRevealedFragments.Count > 0)
                            {
                                leftPoint = firstHorizontal.BackMemberRevealedFragments.FirstOrDefault().LeftPoints.LastOrDefault();
                            }
                            else if (_framingSystem.HasContinuousSill)
                            {
                                leftPoint = firstHorizontal.BackMemberFragments.FirstOrDefault().LeftPoints.FirstOrDefault();
                            }
                            else
                            {
                                leftPoint = firstHorizontal.BackMemberFragments.FirstOrDefault().LeftPoints.LastOrDefault();

                            }

                            // The right end point mirrors the left, using the last fragment's
                            // right points.
                            var lastHorizontal = sillHorizontallsToMerge.Last();
                            if (lastHorizontal.BackMemberRevealedFragments.Count > 0)
                            {

                                rightPoint = lastHorizontal.BackMemberRevealedFragments.LastOrDefault().RightPoints.LastOrDefault();
                            }
                            else if (_framingSystem.HasContinuousSill)
                            {
                                rightPoint = lastHorizontal.BackMemberFragments.LastOrDefault().RightPoints.FirstOrDefault();
                            }
                            else
                            {
                                rightPoint = lastHorizontal.BackMemberFragments.LastOrDefault().RightPoints.LastOrDefault();
                            }

                            // End points are added only when one was found, because the
                            // LastOrDefault and FirstOrDefault calls above can yield null.
                            if (rightPoint != null)
                            {
                                points.Add(rightPoint.Clone() as Point3D);
                            }
                            if (leftPoint != null)
                            {
                                points.Add(leftPoint.Clone() as Point3D);
                            }

                            // Bottom points of every panel between the two sides are included, so
                            // the merged sill follows the region outline, including the panel added
                            // beyond a zero-width one. The zero-width panel itself has no outline.
                            foreach (var p in subPanels)
                            {
                                points.AddRange(RegionExtensions.GetTopBottomPoints(p.RegionMinusReceptors).bottom);
                            }

                            // Sorting by X mixes the end points in with the panel outlines before
                            // pruning.
                            points = points.OrderBy(p => p.X).ToList();

                            GeneratorHelpers.RemoveIntermediatePointsWithSameVector(points);

                            //Remove duplicate points it makes the sill go to zero width elseware
                            for (int i = 0; i < points.Count(); i++)
                            {
                                // Each point's next neighbour is dropped when it matches
                                // approximately, so (40,0), (40,0), (80,0) becomes (40,0), (80,0).
                                var p1 = points[i];
                                var p2 = (i + 1) < points.Count ? points[i + 1] : null;
                                if (p2 != null)
                                {
                                    if (p1.X.AreApproximatelySame(p2.X) && p1.Y.AreApproximatelySame(p2.Y))
                                    {
                                        points.RemoveAt(i + 1);
                                    }
                                }
                            }


                            // This uses the same filter as subPanels; it selects the panels whose
                            // sill slot is swapped below.
                            var subPanelsToMerge = _metadata.Panels.Where(p => p.Number >= pl.Number && p.Number <= pr.Number && p.Width != 0);
                            firstHorizontal.HasMerge = true;
                            firstHorizontal.BackMemberFragments.Clear();
                            firstHorizontal.BackMemberRevealedFragments.Clear();
                            // X is reset to the start panel's X and EndPanel becomes the last
                            // panel in the list, so the member spans the whole run; StartPanel is
                            // unchanged.
                            firstHorizontal.X = firstHorizontal.StartPanel.X;
                            firstHorizontal.EndPanel = panelsToMerge.Last();

                            // The fragments are rebuilt with the sill's own assembly.
                            CreateSillFragments(points, firstHorizontal.Assembly, firstHorizontal);

                            // In each nonzero-width panel, the first horizontal that belongs to
                            // the merge is replaced by firstHorizontal, so all these panels share
                            // one sill object.
                            foreach (var panel in subPanelsToMerge)
                            {
                                var index = panel.Horizontals.FindIndex(h => sillHorizontallsToMerge.Contains(h));
                                panel.Horizontals[index] = firstHorizontal;
                            }

                            // Each vertical the sill now crosses is shortened against every new
                            // fragment, with AssemblyType.Head passed.
                            foreach (var bmf in firstHorizontal.BackMemberFragments)
                            {
                                AdjustmentGenerator.ShortenVerticals(verticalsToShorten, bmf, _metadata, AssemblyType.Head);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a vertical beside a zero-width panel; the right panel is only checked when the
        /// left one is not zero-width. Returns true when it extended a sill across the vertical,
        /// telling the caller to skip. Returns false otherwise, possibly after adding a panel and a
        /// vertical to the caller's lists. Vertical n is looked up as the one right of panel n, so
        /// a zero-width panel 3 gives a left vertical 2 and a right vertical 3.
        /// </summary>
        private bool LeftOrRightPanelIsZeroWidthSillCase(MetaVertical vertical, MetaPanel leftPanel, MetaPanel rightPanel, List<MetaPanel> panelsToMerge, List<MetaVertical> verticalsToShorten)
        {
            var yes = false;
            //if the width of the left panel is zero rotate the check over from the vertical to the left
            if (leftPanel.Width == 0)
            {
                var leftVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == leftPanel.Number - 1);
                var otherLeftPanel = leftVertical?.GetLeftPanel(_metadata);
                // When the far vertical does not interrupt the sill, the merge reaches across it
                // to the panel beyond. Inserting at index 0 keeps the panel list ordered left to
                // right.
                if (otherLeftPanel != null && (leftVertical?.Assembly as VerticalAssembly)?.DoesNotInterruptSill == true)
                {
                    panelsToMerge.Insert(0, otherLeftPanel);
                    verticalsToShorten.Add(leftVertical);
                }
                else if (leftVertical?.Assembly?.Type == AssemblyType.SummerBeam && !_framingSystem.WallJambsInterruptSill)
                {
                    //if zero width panel is the start/end
                    //do nothing, we don't build a sill on the inside of a non inside jamb.
                }
                else
                {
                    // A summer beam with non-interrupting wall jambs returns false with no change.
                    // Any other case extends the right panel's sill leftward across the vertical
                    // and returns true.
                    AdjustmentGenerator.ExtendHorizontalLeft(vertical, rightPanel.Horizontals.FirstOrDefault(h => h.Assembly.Type == AssemblyType.Sill), _metadata);
                    yes = true;
                }
            }
            else if (rightPanel.Width == 0)
            {
                // This mirrors the left side. The far panel is appended so the list stays ordered
                // left to right, and Head, not SummerBeam, is the type that returns false with no
                // change.
                var rightVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == rightPanel.Number);
                var otherRightPanel = rightVertical?.GetRightPanel(_metadata);
                if (otherRightPanel != null && (rightVertical?.Assembly as VerticalAssembly)?.DoesNotInterruptSill == true)
                {
                    panelsToMerge.Add(otherRightPanel);
                    verticalsToShorten.Add(rightVertical);
                }
                else if (rightVertical?.Assembly?.Type == AssemblyType.Head && !_framingSystem.WallJambsInterruptSill)
                {
                    //if zero width panel is the start/end
                    //do nothing, we don't build a sill on the inside of a non inside jamb.
                }
                else
                {
                    // The left panel's sill is extended rightward across the vertical, and true
                    // makes the caller skip this vertical.
                    AdjustmentGenerator.ExtendHorizontalRight(vertical, leftPanel.Horizontals.FirstOrDefault(h => h.Assembly.Type == AssemblyType.Sill), _metadata);
                    yes = true;
                }
            }

            return yes;
        }
    }
}
