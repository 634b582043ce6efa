/*
 * Builds the planar regions that describe an elevation and stores them on the shared
 * ElevationMetadata. CreateElevationRegion starts from the rough-opening rectangle and subtracts
 * rakes, open columns above shorter panels and bulkheads. It then insets that outline corner by
 * corner by the caulk joints, and keeps the band between the two outlines as the caulk regions.
 * RemoveCaulkRegionFromSillForEntrances needs ElevationRegion to exist first and trims sill caulk
 * under entrances. CreateRegionsOnMetaColumns must run before RemoveRegionsFromMetaColumns, which
 * clips the panel and vertical regions to those outlines and then calls
 * CreatePanelRegionMinusReceptors to cut out head and sill receptors.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Class containing methods for performing calculations related to the meta panel regions.
    /// </summary>
    public class RegionGenerator
    {
        /// <summary>
        /// Elevation whose per-edge caulk joint values, when set, take precedence over the framing
        /// system's defaults.
        /// </summary>
        private Elevation _elevation = null;
        /// <summary>
        /// Framing system that supplies default caulk joints and the head and sill receptor flags;
        /// it may be null, in which case caulk falls back to 0.
        /// </summary>
        private FramingSystem _framingSystem = null;
        /// <summary>
        /// Metadata that every method both reads from and writes its results to, so the calls share
        /// state through it.
        /// </summary>
        private ElevationMetadata _metadata = null;

        /// <summary>
        /// Only stores references; nothing is computed until one of the generator methods is
        /// called.
        /// </summary>
        public RegionGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _framingSystem = framingSystem;
            _metadata = metadata;

        }

        /// <summary>
        /// Create a region of the elevation view based on the width and height/rake of the elevation minus the caulk joint spaces.
        /// </summary>
        public void CreateElevationRegion()
        {
            Point3D pointA = new Point3D(0, 0); // Bottom left
            Point3D pointB = new Point3D(0, _metadata.RoughOpeningHeight); // Top left
            Point3D pointC = new Point3D(_metadata.ActualRoughOpeningWidth, _metadata.RoughOpeningHeight); // Top right
            Point3D pointD = new Point3D(_metadata.ActualRoughOpeningWidth, 0); // Bottom right

            // The path repeats pointA at the end so that the outline is closed.
            var outline = new LinearPath(new List<Point3D> { pointA, pointB, pointC, pointD, pointA });

            // Reversing turns the clockwise A-B-C-D order into counterclockwise, so the edges run
            // bottom, right, top, left. WhichCaulk and the inward corner offset below depend on
            // that winding.
            outline.Reverse();

            Region region = new Region(outline);

            // Regen computes the region's geometry before the boolean differences that follow use
            // it.
            region.Regen();

            //Raked panels get removed first because these generated heights
            //are correct per the calcs done in the UI, which then along with the raked panels
            //in the region, gives a more accurate shaped region.

            foreach (MetaRake rake in _metadata.Rakes)
            {
                // Each rake region is cut from the top of the rectangle, and only the first
                // resulting piece is kept.
                region = Region.Difference(region, rake.Region)[0];
            }

            // Each joint uses the elevation's own value if set, otherwise the framing system's,
            // otherwise 0.
            double right = _elevation.CaulkJoints.Right ?? _framingSystem?.RightCaulkJoint ?? 0;
            double left = _elevation.CaulkJoints.Left ?? _framingSystem?.LeftCaulkJoint ?? 0;
            double top = _elevation.CaulkJoints.Top ?? _framingSystem?.TopCaulkJoint ?? 0;
            double bottom = _elevation.CaulkJoints.Bottom ?? _framingSystem?.BottomCaulkJoint ?? 0;

            // Verticals are read at i and i+1, so the loop expects one more vertical than panels:
            // vertical i is the panel's left neighbour and i+1 its right.
            for (int i = 0; i < _metadata.Panels.Count; i++)
            {
                MetaPanel currentPanel = _metadata.Panels[i];
                MetaPanel previousPanel = i == 0 ? null : _metadata.Panels[i - 1];
                MetaPanel nextPanel = i == _metadata.Panels.Count - 1 ? null : _metadata.Panels[i + 1];
                MetaVertical leftVertical = _metadata.Verticals[i];
                MetaVertical rightVertical = _metadata.Verticals[i + 1];

                //Raked panels are skipped for the opening columns, only un-raked panels are considered
                if (!currentPanel.IsRaked && currentPanel.TopY < _metadata.RoughOpeningHeight)
                {

                    //Opening column Regions are extracted from the elevation region
                    Point3D columnPointA = new Point3D(currentPanel.X + left, currentPanel.TopY);
                    // The column runs from the panel top up to the opening height. It starts inset
                    // by one caulk joint on each side, and its width is widened below according to
                    // the neighbours.
                    Point3D columnPointB = new Point3D(currentPanel.X + left, _metadata.RoughOpeningHeight);
                    Point3D columnPointC = new Point3D(currentPanel.X - right + currentPanel.Width, _metadata.RoughOpeningHeight);
                    Point3D columnPointD = new Point3D(currentPanel.X - right + currentPanel.Width, currentPanel.TopY);

                    //Caulk joints on the opening columns are removed
                    if (previousPanel == null)
                    {
                        //This case happens when this is the first panel.
                        columnPointA.X -= leftVertical.Profile;
                        columnPointA.X -= left * 2;
                        // With no panel to the left, the cut is widened over the left vertical and
                        // two joints. Example: X=100, left=0.5, profile=2 gives A.x = 100.5 - 2 -
                        // 1 = 97.5.
                        columnPointB.X -= leftVertical.Profile;
                        columnPointB.X -= left * 2;
                    }
                    else
                    {
                        if (previousPanel.TopY == currentPanel.TopY)
                        {
                            columnPointA.X -= leftVertical.Profile;
                            columnPointA.X -= left;
                            columnPointB.X -= leftVertical.Profile;
                            // A neighbour at the same height gets the vertical plus one joint, so
                            // adjacent columns meet. A taller neighbour gets no widening, and the
                            // column stays inset by the caulk.
                            columnPointB.X -= left;
                        }
                        else if (previousPanel.TopY < currentPanel.TopY)
                        {
                            columnPointA.X -= leftVertical.Profile;
                            columnPointA.X -= left * 2;
                            // A neighbour with a lower top needs the joint on both faces of the
                            // vertical removed, hence two joints.
                            columnPointB.X -= leftVertical.Profile;
                            columnPointB.X -= left * 2;
                        }
                    }

                    if (nextPanel == null)
                    {
                        //This case happens when this is the last panel.
                        columnPointC.X += right * 2;
                        // Mirrors the left side: with no panel to the right, the cut is widened
                        // past the right vertical and two joints. Example: X=100, W=50, right=0.5,
                        // profile=2 gives C.x = 149.5 + 1 + 2 = 152.5.
                        columnPointC.X += rightVertical.Profile;
                        columnPointD.X += right * 2;
                        columnPointD.X += rightVertical.Profile;
                    }
                    else
                    {
                        if (nextPanel.TopY == currentPanel.TopY)
                        {
                            columnPointC.X += right;
                            columnPointC.X += rightVertical.Profile;
                            // A neighbour at the same height on the right gets the vertical plus
                            // one joint.
                            columnPointD.X += right;
                            columnPointD.X += rightVertical.Profile;
                        }
                        else if (nextPanel.TopY < currentPanel.TopY)
                        {
                            columnPointC.X += right * 2;
                            // A lower neighbour on the right gets the vertical plus two joints.
                            columnPointC.X += rightVertical.Profile;
                            columnPointD.X += right * 2;
                            columnPointD.X += rightVertical.Profile;

                        }
                    }
                    Point3D[] columnPts = { columnPointA, columnPointB, columnPointC, columnPointD, columnPointA };
                    LinearPath pathNew = new LinearPath(columnPts);
                    Region columnOpening = new Region(pathNew);

                    // The widened column is removed from the elevation region, opening the area
                    // above this panel.
                    region = Region.Difference(region, columnOpening)[0];
                }
                if (currentPanel.BulkheadHeight > 0)
                {
                    //Region for removing the caulk joint

                    Point3D pointAPanel = new Point3D(currentPanel.X, currentPanel.Y);
                    // The bulkhead rectangle spans the panel width from its bottom Y up by
                    // BulkheadHeight. It is subtracted from the elevation region at the end of
                    // this block.
                    Point3D pointBPanel = new Point3D(currentPanel.X, currentPanel.Y + currentPanel.BulkheadHeight);
                    Point3D pointCPanel = new Point3D(currentPanel.X + currentPanel.Width, currentPanel.Y + currentPanel.BulkheadHeight);
                    Point3D pointDPanel = new Point3D(currentPanel.X + currentPanel.Width, currentPanel.Y);


                    Point3D[] pts = { pointAPanel, pointBPanel, pointCPanel, pointDPanel, pointAPanel };
                    LinearPath path = new LinearPath(pts);
                    Region regionMinusCaulk = new Region(path);

                    //Remove the caulk joint from the Region to the left
                    if (currentPanel.BulkheadHeight > leftVertical.BulkheadHeight && right > 0)
                    {
                        // Where the panel's bulkhead rises above the left vertical's, a strip as
                        // wide as the right joint is carved out of the removal shape. It sits
                        // against the vertical's right face, from the vertical's bulkhead top to
                        // the panel's, so that strip stays in the elevation region.
                        double rightMaxY = leftVertical.Y + leftVertical.BulkheadHeight;
                        Point3D rightPoint1 = new Point3D(leftVertical.X + leftVertical.Profile, rightMaxY);
                        Point3D rightPoint2 = new Point3D(rightPoint1.X, currentPanel.Y + currentPanel.BulkheadHeight);
                        Point3D rightPoint3 = new Point3D(rightPoint1.X + right, currentPanel.Y + currentPanel.BulkheadHeight);
                        Point3D rightPoint4 = new Point3D(rightPoint1.X + right, rightMaxY);
                        Point3D[] rightCaulkJointPts = { rightPoint1, rightPoint2, rightPoint3, rightPoint4, rightPoint1 };
                        LinearPath rightCaulkJoint = new LinearPath(rightCaulkJointPts);
                        Region rightCaulkJointRegion = new Region(rightCaulkJoint);

                        regionMinusCaulk = Region.Difference(regionMinusCaulk, rightCaulkJointRegion)[0];

                    }
                    //Remove the caulk joint from the Region to the right
                    if (currentPanel.BulkheadHeight > rightVertical.BulkheadHeight && left > 0)
                    {
                        // Likewise, a strip as wide as the left joint is kept against the right
                        // vertical's left face when the panel's bulkhead is taller than that
                        // vertical's.
                        double leftMaxY = rightVertical.Y + rightVertical.BulkheadHeight;
                        Point3D leftPoint1 = new Point3D(rightVertical.X - left, leftMaxY);
                        Point3D leftPoint2 = new Point3D(leftPoint1.X, currentPanel.Y + currentPanel.BulkheadHeight);
                        Point3D leftPoint3 = new Point3D(leftPoint1.X + left, currentPanel.Y + currentPanel.BulkheadHeight);
                        Point3D leftPoint4 = new Point3D(leftPoint1.X + left, leftMaxY);
                        Point3D[] rightCaulkJointPts = { leftPoint1, leftPoint2, leftPoint3, leftPoint4, leftPoint1 };
                        rightCaulkJointPts.Reverse();
                        LinearPath leftCaulkJoint = new LinearPath(rightCaulkJointPts);
                        Region leftCaulkJointRegion = new Region(leftCaulkJoint);

                        regionMinusCaulk = Region.Difference(regionMinusCaulk, leftCaulkJointRegion)[0];
                    }
                    // Only the bulkhead area minus the kept strips is removed from the elevation
                    // region.
                    region = Region.Difference(region, regionMinusCaulk)[0];
                }
            }

            // Vertical bulkheads are removed as rectangles from y=0 up to the vertical's bulkhead
            // height across its profile width.
            foreach (MetaVertical v in _metadata.Verticals)
            {
                if (v.BulkheadHeight > 0)
                {
                    Point3D pointAVert = new Point3D(v.X, 0);
                    Point3D pointBVert = new Point3D(v.X, 0 + v.BulkheadHeight);
                    Point3D pointCVert = new Point3D(v.X + v.Profile, 0 + v.BulkheadHeight);
                    Point3D pointDVert = new Point3D(v.X + v.Profile, 0);
                    //These bulkhead caulk extractions are on the extreme left and extreme right verticals,
                    //they need the jamb caulk extraction added to them to make the caulk joint fit the actual elevation size.
                    if (v.VerticalNumber == _elevation.NumberOfPanels)
                    {
                        // The last vertical, numbered NumberOfPanels, is widened right by the
                        // right jamb joint.
                        pointCVert.X += right;
                        pointDVert.X += right;
                    }
                    if (v.VerticalNumber == 0)
                    {
                        // Vertical 0 is widened left by the left jamb joint.
                        pointBVert.X -= left;
                        pointAVert.X -= left;

                    }
                    Point3D[] ptArVert = { pointAVert, pointBVert, pointCVert, pointDVert, pointAVert };
                    ptArVert.Reverse();
                    LinearPath lpVert = new LinearPath(ptArVert);
                    Region vertRegion = new Region(lpVert);

                    // Only the first piece of each difference is kept.
                    region = Region.Difference(region, vertRegion)[0];
                }
            }
            // Collects one inset corner per edge of the finished elevation outline.
            List<Point3D> pts2 = new List<Point3D>();

            // The full outline, before any caulk inset, is what later methods clip verticals and
            // entrance extractions against.
            _metadata.ElevationRegion = region;

            //Build the edges of the elevation region
            List<Line> edges = new List<Line>();
            // Vertices are regenerated if missing, because the edge list is built from them.
            if (region.Vertices == null)
            {
                region.Regen();
            }
            Point3D[] vertices = region.Vertices;
            // Each vertex is joined to the next, and the last one wraps back to vertex 0, forming
            // a closed ring of edges.
            for (int j = 0; j < vertices.Length; j++)
            {
                if (j == region.Vertices.Length - 1)
                {
                    edges.Add(new Line(vertices[j], vertices[0]));
                }
                else
                {
                    edges.Add(new Line(vertices[j], vertices[j + 1]));
                }
            }

            //Offset every corner inwards by the caulk joint of its edges
            for (int j = 0; j < edges.Count; j++)
            {
                Line currentEdge = edges[j];
                // The last edge pairs with the first one, so every corner is handled exactly once.
                Line nextEdge = j + 1 != edges.Count ? edges[j + 1] : null;
                if (nextEdge is null)
                {
                    nextEdge = edges[0];
                }
                Vector3D direction = currentEdge.Direction;
                // This is the left-hand normal of the edge, which points inward for the
                // counterclockwise outline.
                Vector3D offset = new Vector3D(-direction.Y, direction.X);
                double currentCaulk = WhichCaulk(direction);
                double nextCaulk = WhichCaulk(nextEdge.Direction);
                // The end point is pushed inward by the current edge's caulk. If the next edge
                // turns, the point is then slid along the current edge to sit the next edge's
                // caulk inside it.
                offset.Length = currentCaulk;
                Point3D offsetPoint = (Point3D)currentEdge.EndPoint.Clone();
                Transformation translation = new Transformation();
                translation.Translation(offset.X, offset.Y, 0);
                offsetPoint.TransformBy(translation);
                // Collinear edges need no slide along the edge.
                if (!MathEx.AreApproximatelySame(nextEdge.Direction.Angle, currentEdge.Direction.Angle))
                {
                    // Example: bottom edge (0,0)->(W,0) with bottom caulk b, then an upward edge
                    // with right caulk r. The offset moves (W,0) to (W,b). The angle is pi/2 - (0
                    // - pi/2) = pi, so the cosine is -1, the overlap is about 0 and the shift is
                    // -r. The point moves back by r to (W-r, b).
                    double angle = nextEdge.Direction.Angle - (currentEdge.Direction.Angle - Math.PI / 2);
                    double cosine = Math.Sin(Math.PI / 2 - angle);
                    double overlap = Math.Tan(angle) * currentCaulk;
                    double shift = nextCaulk / cosine - overlap;
                    Transformation shiftTranslation = new Transformation();
                    Vector3D shiftDirection = (Vector3D)direction.Clone();
                    shiftDirection.Reverse();
                    // The length is set to -shift along the reversed direction, so a negative
                    // shift moves the point back along the edge.
                    shiftDirection.Length = -shift;
                    shiftTranslation.Translation(shiftDirection);
                    offsetPoint.TransformBy(shiftTranslation);
                }
                pts2.Add(offsetPoint);
            }
            // Repeating the first corner closes the inset outline.
            pts2.Add((Point3D)pts2[0].Clone());

            Region elevationMinusCaulk = new Region(new LinearPath(pts2));
            // The inset outline is the elevation minus its caulk joints; panel regions are later
            // clipped to it.
            _metadata.ElevationMinusCaulkRegion = elevationMinusCaulk;

            // With every joint at 0 the two outlines coincide, so no caulk regions are added.
            // Otherwise each piece of the band between them becomes a caulk region.
            if (top != 0 || bottom != 0 || left != 0 || right != 0)
            {
                var difference = Region.Difference(region, elevationMinusCaulk);

                foreach (Region r in difference)
                {
                    _metadata.CaulkRegions.Add(r);
                }
            }
        }

        /// <summary>
        /// Get the caulk joint belonging to an edge of the elevation region by its direction.
        /// </summary>
        /// <param name="direction">The direction of the edge.</param>
        /// <returns>The caulk joint size for the edge.</returns>
        private double WhichCaulk(Vector3D direction)
        {
            // Uses the same precedence as CreateElevationRegion: the elevation value, then the
            // framing system value, then 0.
            double right = _elevation.CaulkJoints.Right ?? _framingSystem?.RightCaulkJoint ?? 0;
            double left = _elevation.CaulkJoints.Left ?? _framingSystem?.LeftCaulkJoint ?? 0;
            double top = _elevation.CaulkJoints.Top ?? _framingSystem?.TopCaulkJoint ?? 0;
            double bottom = _elevation.CaulkJoints.Bottom ?? _framingSystem?.BottomCaulkJoint ?? 0;

            double caulk;
            // On the counterclockwise outline, an edge pointing up (pi/2) is the right side and
            // one pointing down (-pi/2) is the left side. Exact comparison means any edge that is
            // not exactly vertical falls to top or bottom.
            if (direction.Angle == Math.PI / 2)
            {
                caulk = right;
            }
            else if (direction.Angle == -Math.PI / 2)
            {
                caulk = left;
            }
            else if (Math.Abs(direction.Angle) > Math.PI / 2)
            {
                // Edges heading left (absolute angle over pi/2) are along the top; all others,
                // such as angle 0 heading right, are along the bottom.
                caulk = top;
            }
            else
            {
                caulk = bottom;
            }
            return caulk;
        }

        /// <summary>
        /// Remove the sill caulk joint beneath each entrance from the caulk joint regions of the meta.
        /// </summary>
        internal void RemoveCaulkRegionFromSillForEntrances()
        {
            // Depends on CreateElevationRegion having filled ElevationRegion and CaulkRegions.
            if (_metadata.ElevationRegion is null) throw new InvalidOperationException("ElevationRegion must be generated before calling this function.");

            //The elevation region is compared with the region created to remove the caulk joint.
            //This is because at this point in the workflow, it is the full region.
            var region = _metadata.ElevationRegion;
            var linearTest = new LinearPath(region.GetOutline());
            var testLength = linearTest.Length();

            //Get the panels the command applies to, if they're closing first and last respectively
            //This method takes a vertical index, rather than the panel index. It should be
            //one number smaller than the panel index unless reversing the index.

            foreach (var entrance in _metadata.Entrances)
            {
                int startPanel = entrance.Command.StartPanel;
                int endPanel = entrance.Command.EndPanel;

                // The entrance spans from the vertical left of StartPanel (number StartPanel-1) to
                // the vertical numbered EndPanel.
                MetaVertical firstVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == startPanel - 1);

                MetaVertical lastVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == endPanel);

                //Get the sill caulk Height for the extraction rectange

                double bottom = _elevation.CaulkJoints.Bottom ?? _framingSystem?.BottomCaulkJoint ?? 0;
                // With no bottom joint there is no sill caulk to trim.
                if (bottom != 0)
                {

                    //Plumb, square doorways have a sill receptor,
                    //create the extraction region with different points.
                    Region leftToRightBackwards;
                    // When door jambs interrupt the continuous sill, or there is no continuous
                    // sill, the cut spans the outer faces of both verticals. Otherwise it spans
                    // only the gap between their inner faces.
                    if (_framingSystem != null && (_framingSystem.HasContinuousSill && _framingSystem.DoorJambsInterruptContinuousSill || !_framingSystem.HasContinuousSill))
                    {
                        Point3D entrancePointLeft = new Point3D(lastVertical.X + lastVertical.Profile, 0);
                        Point3D entrancePointRight = new Point3D(firstVertical.X, 0);
                        Point3D colPointRight = new Point3D(firstVertical.X, bottom);
                        Point3D colPointLeft = new Point3D(lastVertical.X + lastVertical.Profile, bottom);

                        Point3D[] ptArRemoveBottomCaulk = { entrancePointLeft, colPointLeft, colPointRight, entrancePointRight, entrancePointLeft };
                        LinearPath removeBottomCaulk = new LinearPath(ptArRemoveBottomCaulk);
                        removeBottomCaulk.Reverse();
                        // The removal shape is a rectangle from y=0 up to the bottom caulk height.
                        leftToRightBackwards = new Region(removeBottomCaulk);
                    }
                    else
                    {
                        Point3D entrancePointLeft = new Point3D(lastVertical.X, 0);
                        Point3D entrancePointRight = new Point3D(firstVertical.X + firstVertical.Profile, 0);
                        Point3D colPointRight = new Point3D(firstVertical.X + firstVertical.Profile, bottom);
                        Point3D colPointLeft = new Point3D(lastVertical.X, bottom);

                        Point3D[] ptArRemoveBottomCaulk = { entrancePointLeft, colPointLeft, colPointRight, entrancePointRight, entrancePointLeft };
                        LinearPath removeBottomCaulk = new LinearPath(ptArRemoveBottomCaulk);
                        removeBottomCaulk.Reverse();
                        leftToRightBackwards = new Region(removeBottomCaulk);
                    }


                    if (_metadata.CaulkRegions.Count > 0)
                    {
                        // Count is re-read on each pass, so pieces appended below are visited as
                        // well.
                        for (int i = 0; i < _metadata.CaulkRegions.Count; i++)
                        {

                            var caulkRegion = _metadata.CaulkRegions[i];
                            var intersectionInCaulkRegions = Region.Intersection(caulkRegion, leftToRightBackwards);
                            if (intersectionInCaulkRegions.Any())
                            {
                                var difference = Region.Difference(caulkRegion, leftToRightBackwards);
                                if (difference.Any())
                                {
                                    // The first remaining piece replaces the original caulk region
                                    // in place, and any further pieces are appended, so none of
                                    // the remaining caulk is lost.
                                    _metadata.CaulkRegions[i] = difference[0];
                                    if (difference.Length > 1)
                                    {
                                        for (int j = 1; j < difference.Length; j++)
                                        {
                                            var additionalRegion = difference[j];
                                            _metadata.CaulkRegions.Add(additionalRegion);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Panel column regions run from the top of the bulkhead to TopY. Each rake that overlaps a
        /// panel's region has its command index recorded on that panel once.
        /// </summary>
        public void CreateRegionsOnMetaColumns()
        {
            foreach (var panel in _metadata.Panels)
            {
                // Example: Y=0, bulkhead 10, TopY 100 gives a rectangle 90 high starting at y=10.
                var linearPathPanel = new LinearPath(panel.X, panel.Y+panel.BulkheadHeight, panel.Width, panel.TopY-panel.Y-panel.BulkheadHeight);
                var regionPanel = new Region(linearPathPanel);
                panel.Region = regionPanel;
                foreach (var rake in _metadata.Rakes)
                {
                    if(Region.Intersection(regionPanel, rake.Region).Any())
                    {
                        if (!panel.RakeCommandIndexes.Contains(rake.RakeCommandIndex))
                        {
                            panel.RakeCommandIndexes.Add(rake.RakeCommandIndex);
                        }
                    }
                }
            }

            // Vertical column regions span the full height from Y to TopY across the profile
            // width.
            foreach (var vert in _metadata.Verticals)
            {
                var LinearPathVert = new LinearPath(vert.X, vert.Y, vert.Profile, vert.TopY - vert.Y);
                var regionVert = new Region(LinearPathVert);
                vert.Region = regionVert;
                vert.Region.Regen();
            }
        }

        /// <summary>
        /// Verticals are clipped to the full elevation region and then lose any overlapping caulk.
        /// Panels are clipped to the inset region.
        /// </summary>
        public void RemoveRegionsFromMetaColumns()
        {
            foreach (var vert in _metadata.Verticals)
            {

                // Only the first intersection piece is kept.
                var intersectedRegion = Region.Intersection(vert.Region, _metadata.ElevationRegion);
                if (intersectedRegion.Any())
                {
                    vert.Region = intersectedRegion[0];
                    vert.Region = RemoveCaulkRegionFromMetaColumns(vert.Region);
                }
                if(vert.Region is null)
                {
                    vert.IsExcluded = true;
                    vert.TopY = vert.Region.GetMaxY();
                }
            }

            foreach (var panel in _metadata.Panels)
            {
                // Panels use the inset region, so their regions and tops exclude the caulk joints.
                var intersectedPanelRegion = Region.Intersection(panel.Region, _metadata.ElevationMinusCaulkRegion);
                if(panel.Width == 0)
                {
                    // A zero-width panel has its TopY lowered by the top caulk joint.
                    var topCaulk = _metadata.CaulkJoints.Top;
                    panel.TopY = panel.TopY - topCaulk;
                }
                if (intersectedPanelRegion.Any())
                {
                    panel.Region = intersectedPanelRegion[0];
                    // TopY becomes the highest point of the clipped region, reflecting rakes and
                    // the top joint.
                    panel.TopY = panel.Region.GetMaxY();
                }
            }

            // Receptor cutting needs the clipped panel regions set just above.
            CreatePanelRegionMinusReceptors();
        }


        /// <summary>
        /// Remove the given region from the metavertical column region.
        /// </summary>
        /// <param name="region">The vertical column region to have a region removed. </param>
        /// <returns>The new column region minus the caulk joint region.</returns>
        internal Region RemoveCaulkRegionFromMetaColumns(Region region)
        {
            // Each overlapping caulk region is subtracted in turn, and only the first piece of
            // each difference carries on to the next subtraction.
            if (_metadata.CaulkRegions.Count > 0)
            {
                foreach(var caulkRegion in _metadata.CaulkRegions)
                {

                    // Both regions are regenerated when their vertices are missing, before they
                    // are intersected.
                    if (caulkRegion.Vertices == null)
                    {
                        caulkRegion.Regen();
                    }
                    if (region.Vertices == null)
                    {
                        region.Regen();
                    }
                    var intersectionInCaulkRegions = Region.Intersection(caulkRegion, region);
                    if (intersectionInCaulkRegions.Any())
                    {
                        var difference = Region.Difference(region, caulkRegion);
                        if (difference.Any())
                        {
                            region = difference[0];
                        }
                    }
                }
            }
            return region;
        }

        /// <summary>
        /// Not caulking the receptors because the vertical width and bulkhead heights are likely different than the horizontal ones.
        /// Cutting the receptors out of the region ensures proper caulking length. 
        /// </summary>
        /// <returns>None</returns>
        internal void CreatePanelRegionMinusReceptors()
        {
            //Punched openings have no receptors.
            if (!_metadata.IsPunchOpening)
            {
                // Any elevation that is not a punched opening must have a framing system, because
                // the receptor flags come from it.
                if (_framingSystem is null) throw new InvalidOperationException("Framing system is null but the elevation doesn't appear to be a punched opening.");
                //Receptors at window openings are a guiding track and a sill receptor ("Rollover Sill"). We only want those to NOT be caulked.
                foreach (MetaPanel panel in _metadata.Panels)
                {
                    // Each panel starts from its clipped region, so a panel is left unchanged if
                    // the flags below are off or no intersection is found.
                    panel.RegionMinusReceptors = panel.Region;
                }

                if (_framingSystem.HasContinuousHead)
                {
                    //Get the top receptors
                    if (_metadata.HeadReceptor is null) throw new NullReferenceException("_metadata.HeadReceptor is null but the framing system indicates it should have a continuous head receptor.");
                    // Every fragment of every head receptor run is flattened into one sequence of
                    // regions.
                    var headReceptors = _metadata.HeadReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments).Select(f => f.Region);

                    Region regionToDifference = _metadata.ElevationMinusCaulkRegion;

                    foreach (var r in headReceptors)
                    {
                        r.Regen();
                        // Each fragment is subtracted from the inset elevation region, keeping
                        // only the first piece. The working region is regenerated after each step.
                        if (Region.Difference(regionToDifference, r).Count() >= 1)
                        {
                            regionToDifference = Region.Difference(regionToDifference, r)[0];
                        }
                        regionToDifference.Regen();
                    }

                    foreach (var panel in _metadata.Panels)
                    {
                        // Intersecting each panel with the trimmed inset region removes the head
                        // receptor area from that panel.
                        Region[] intersectionArray = Region.Intersection(panel.RegionMinusReceptors, regionToDifference);
                        if (intersectionArray.Length != 0)
                        {
                            panel.RegionMinusReceptors = intersectionArray[0];
                        }
                    }
                }

                if (_framingSystem.HasContinuousSill)
                {
                    //Get the bottom receptors
                    if (_metadata.SillReceptor is null) throw new NullReferenceException("_metadata.SillReceptor is null but the framing system indicates it should have a continuous head receptor.");
                    // The sill receptors are handled the same way, but each fragment is subtracted
                    // only if it actually overlaps.
                    var sillReceptors = _metadata.SillReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments).Select(f => f.Region);

                    // Starts again from the untrimmed inset region, so the head and sill cuts meet
                    // only through the panel regions they each narrow.
                    Region regionToDifference = _metadata.ElevationMinusCaulkRegion;
                    foreach (var r in sillReceptors)
                    {
                        if (Region.Intersection(regionToDifference, r).Any())
                        {
                            regionToDifference = Region.Difference(regionToDifference, r)[0];
                        }
                    }

                    foreach (var panel in _metadata.Panels)
                    {
                        Region[] intersectionArray = Region.Intersection(panel.RegionMinusReceptors, regionToDifference);
                        if (intersectionArray.Length != 0)
                        {
                            panel.RegionMinusReceptors = intersectionArray[0];
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Remove a given region from the caulk joint regions of the meta.  
        /// </summary>
        /// <param name="caulkRegions">The Region list containing all the caulk joint Regions.</param>
        /// <param name="caulkExtractionRegion">The Region being checked for intersection and removed.</param>
        public static void RemoveRegionFromCaulkRegions(List<Region> caulkRegions, Region caulkExtractionRegion)
        {
            // Unlike the entrance trimming, only the first piece of each difference replaces the
            // caulk region; any extra pieces are not added to the list.
            for (int i = 0; i < caulkRegions.Count; i++)
            {
                var caulkRegion = caulkRegions[i];
                var intersectionInCaulkRegions = Region.Intersection(caulkRegion, caulkExtractionRegion);
                if (intersectionInCaulkRegions.Length != 0)
                {
                    var difference = Region.Difference(caulkRegion, caulkExtractionRegion);
                    if (difference.Length != 0)
                    {
                        caulkRegions[i] = difference[0];
                    }
                }
            }
        }


    }
}
