using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using static FendeVio.Core.Metadata.Generators.HorizontalGenerator;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Builds the continuous head and sill receptor runs for one elevation and splits them at
    /// splice commands. Results are written into the shared ElevationMetadata rather than returned.
    /// </summary>
    public class MetaReceptorGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        private FramingSystem _framingSystem;
        private SharedGenerator _sharedGenerator;

        /// <summary>
        /// The metadata is held by reference, so every Define and Splice call mutates the caller's
        /// object.
        /// </summary>
        public MetaReceptorGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
            _sharedGenerator = new SharedGenerator();
        }

        #region Top & Bottom Receptors

        /// <summary>
        /// Head and sill are built independently. Either or both can be skipped by the framing
        /// system flags, which leaves the matching MetaReceptor null. The splice methods check for
        /// that null.
        /// </summary>
        internal void DefineMetaReceptors()
        {
            // Don't build receptors on punch openings or if there's no framing system
            if (_framingSystem is null || _elevation.IsPunchOpening)
                return;

            // Define/build the head meta receptor
            if (_framingSystem.HasContinuousHead)
            {
                // The cast assumes the shared lookup returns a ReceptorAssembly for continuous
                // head types. Any other type throws here.
                var headReceptorAssembly = (ReceptorAssembly)_sharedGenerator.GetReceptorAssemblyOrDefault(_framingSystem, _elevation, AssemblyType.ContinuousHead, _metadata);
                DefineHeadReceptors(headReceptorAssembly);
            }

            // Define/build the sill meta receptor
            if (_framingSystem.HasContinuousSill)
            {
                var sillReceptorAssembly = (ReceptorAssembly)_sharedGenerator.GetReceptorAssemblyOrDefault(_framingSystem, _elevation, AssemblyType.ContinuousSill, _metadata);
                DefineSillReceptors(sillReceptorAssembly);
            }
        }

        #region Top Receptor: Defining Continuous Head

        /// <summary>
        /// Runs are cut wherever the outline has a vertical step, so each run follows only sloped
        /// or level top segments. Each run is then broken into one fragment per segment.
        /// </summary>
        internal void DefineHeadReceptors(ReceptorAssembly headReceptorAssembly)
        {
            var verticals = _metadata.Verticals.ToList();
            // First and Last throw when there are no verticals, so the metadata must already
            // contain at least one.
            var firstVertical = verticals.First();
            var lastVertical = verticals.Last();

            var fullReceptorRuns = new List<ReceptorRun>();
            var currentReceptorRun = new ReceptorRun { ReceptorType = ReceptorType.HeadReceptor, BackMemberGap = headReceptorAssembly.SpliceConfigurationModel.BackMemberGap };

            // Get the top points of the elevation outline
            Point3D[] topPoints = _metadata.ElevationMinusCaulkRegion.GetTopBottomPoints().Item1.ToArray();

            // Shift top points by position of the left + right verticals to create the correct outline
            if (_framingSystem.WallJambsInterruptContinuousHead)
            {
                var firstTopPoint = topPoints.First();
                var lastTopPoint = topPoints.Last();
                // Needs at least two top points. Fewer than two would index outside the array.
                var secondLastTopPoint = topPoints[topPoints.Length - 2];
                var firstAngle = new Vector3D(firstTopPoint, topPoints[1]);
                var lastAngle = new Vector3D(secondLastTopPoint, lastTopPoint);

                // Find the distance to shift the line depending on angle & shift
                var firstShift = GeneratorHelpers.GetVerticalShiftLengthFromVector(firstVertical.Profile, firstAngle.Angle);
                var lastShift = GeneratorHelpers.GetVerticalShiftLengthFromVector(lastVertical.Profile, lastAngle.Angle);

                // Shift end points
                GeneratorHelpers.TransformPointOnAngleAxis(firstAngle.Angle, firstShift, firstTopPoint);
                // The shift is negated so the right end moves back along its segment toward the
                // inside of the opening, mirroring the left end.
                GeneratorHelpers.TransformPointOnAngleAxis(lastAngle.Angle, -lastShift, lastTopPoint);
            }

            for (int i = 0; i < topPoints.Length; i++)
            {
                var point = topPoints[i];
                // A null next point marks the final point, which closes whatever run is still
                // open.
                var nextPoint = i == topPoints.Length - 1 ? null : topPoints[i + 1];

                currentReceptorRun.Points.Add(point);

                if (nextPoint != null)
                {
                    // End of the current run and started new run
                    if (Math.Abs(new Vector3D(point, nextPoint).Angle).AreApproximatelySame(Math.PI / 2))
                    {
                        fullReceptorRuns.Add(currentReceptorRun);
                        currentReceptorRun = new ReceptorRun { ReceptorType = ReceptorType.HeadReceptor, BackMemberGap = headReceptorAssembly.SpliceConfigurationModel.BackMemberGap };
                    }
                }
                else
                {
                    // Adds the entire run that has all been combined into a single run
                    fullReceptorRuns.Add(currentReceptorRun);
                }
            }

            // Create meta fragment from the receptor as a rectangle
            // working from left to right and using the top line to do so
            foreach (var receptorRun in fullReceptorRuns)
            {
                // X and RightX are taken from the points themselves, so on a sloped run they are
                // the horizontal extents, not the segment ends.
                receptorRun.X = receptorRun.Points.Min(p => p.X);
                receptorRun.RightX = receptorRun.Points.Max(p => p.X);
                var items = receptorRun.Points;
                var fragments = new List<MetaHorizontalFragment>();
                CreateHeadReceptorFragments(items.ToArray(), headReceptorAssembly, fragments);
                receptorRun.ReceptorFragments.AddRange(fragments);
                // The unspliced list is a separate list, so later changes to ReceptorFragments do
                // not change its membership.
                receptorRun.ReceptorFragmentsUnspliced.AddRange(fragments.ToList());
            }

            _metadata.HeadReceptor = new MetaReceptor()
            {
                Assembly = headReceptorAssembly,
                ReceptorRuns = fullReceptorRuns
            };
        }
        #endregion

        #region Bottom Receptor: Defining Continuous Sill
        /// <summary>
        /// The sill is built from column groups rather than the outline. Columns sharing a bulkhead
        /// height and touching edge to edge form one flat rectangular run.
        /// </summary>
        internal void DefineSillReceptors(ReceptorAssembly sillReceptorAssembly)
        {
            _metadata.SillReceptor = new MetaReceptor()
            {
                Assembly = sillReceptorAssembly
            };

            // Get columns & ordering by left x, always start on the left
            var columns = GetMetaColumnsMinusEntrancePanels();

            // Get panels grouped by bulkhead height (assuming fixed framing system)
            var panelsGroupedByBulkheadHeight = columns.GroupBy(p => p.BulkheadHeight);

            // Separate each group if any panels are not consecutive in the group
            var separatedByConsecutiveness = GroupConsecutiveMetaColumns(panelsGroupedByBulkheadHeight);

            // Create the sill receptor
            foreach (var newGroup in separatedByConsecutiveness)
            {
                var firstPanelInGroup = newGroup.First();
                var lastPanelInGroup = newGroup.Last();

                // First check if we need to address the interference for split panels being hit my verticals
                if (newGroup.Count == 1 && firstPanelInGroup is MetaVertical panel && panel.IsDoorJamb)
                {
                    // The elevation's own bottom caulk wins, and the framing system value is the
                    // fallback.
                    var bottomCaulk = (_elevation.CaulkJoints.Bottom ?? _framingSystem.BottomCaulkJoint);
                    var caulkPointTopLeft = new Point3D(panel.X, bottomCaulk);
                    var caulkPointTopRight = new Point3D(panel.X + panel.Profile, bottomCaulk);

                    var pointTopLeft = new Point3D(panel.X, 0);
                    var pointTopRight = new Point3D(panel.X + panel.Profile, 0);

                    var polygon = new Region(new LinearPath(pointTopLeft, pointTopRight, caulkPointTopRight, caulkPointTopLeft, pointTopLeft));

                    // Remove the extra shaved caulk region that is created based on the framing system's setting
                    RegionGenerator.RemoveRegionFromCaulkRegions(_metadata.CaulkRegions, polygon);
                    continue;
                }

                // Creates each receptor set
                var receptorRun = new ReceptorRun
                {
                    X = firstPanelInGroup.X,
                    Y = firstPanelInGroup.BulkheadHeight + _metadata.CaulkJoints.Bottom,
                    RightX = lastPanelInGroup.X + ((lastPanelInGroup as MetaPanel)?.Width ?? (lastPanelInGroup as MetaVertical).Profile),
                    ReceptorType = ReceptorType.SillReceptor,
                    BackMemberGap = sillReceptorAssembly.SpliceConfigurationModel.BackMemberGap
                };
                _metadata.SillReceptor.ReceptorRuns.Add(receptorRun);
            }

            // Sort the runs to be from left to right
            _metadata.SillReceptor.ReceptorRuns = _metadata.SillReceptor.ReceptorRuns.OrderBy(r => r.X).ToList();

            // Trim the end of the receptor runs with the vertical profiles, left & right
            var verticals = _metadata.Verticals.ToList();
            var firstVertical = verticals.First();
            var lastVertical = verticals.Last();

            if (_framingSystem.WallJambsInterruptContinuousSill && _metadata.SillReceptor.ReceptorRuns.Count > 0)
            {
                var firstRun = _metadata.SillReceptor.ReceptorRuns.First();
                var lastRun = _metadata.SillReceptor.ReceptorRuns.Last();

                // Only a wall jamb that survived entrance filtering as the outermost column
                // shortens the run. When an entrance panel or jamb is at the edge, the run end is
                // left as is.
                if (columns[0] is MetaVertical mv0 && !mv0.IsPartOfEntrance)
                {
                    firstRun.X += firstVertical.Profile;
                }
                if (columns[columns.Count - 1] is MetaVertical mvLast && !mvLast.IsPartOfEntrance)
                {
                    lastRun.RightX -= lastVertical.Profile;
                }
            }

            // Add the meta fragments to each receptor item from left to right
            foreach (var receptorRun in _metadata.SillReceptor.ReceptorRuns)
            {
                var pointTopLeft = new Point3D(receptorRun.X, receptorRun.Y);
                var pointTopRight = new Point3D(receptorRun.RightX, receptorRun.Y);
                // Y grows upward here, so the rectangle spans from the run's Y to Y plus the
                // receptor profile.
                var pointBottomRight = new Point3D(receptorRun.RightX, receptorRun.Y + sillReceptorAssembly.Profile);
                var pointBottomLeft = new Point3D(receptorRun.X, receptorRun.Y + sillReceptorAssembly.Profile);

                var polygon = new Region(new LinearPath(pointTopLeft, pointTopRight, pointBottomRight, pointBottomLeft, pointTopLeft));
                var position = new Vector3D(pointTopLeft, pointTopRight);
                var metaFragment = new MetaHorizontalFragment(polygon, position, TrianglePointDirection.NotATriangle);
                receptorRun.ReceptorFragments.Add(metaFragment);
                // This is a distinct fragment instance, so splicing the fragment in
                // ReceptorFragments does not alter this one.
                receptorRun.ReceptorFragmentsUnspliced.Add(new MetaHorizontalFragment(polygon, position, TrianglePointDirection.NotATriangle));
            }
        }

        /// <summary>
        /// Splits each bulkhead-height group wherever one column's right edge does not meet the
        /// next column's X within tolerance. Columns are taken in the order the grouping yields
        /// them.
        /// </summary>
        public List<List<MetaColumn>> GroupConsecutiveMetaColumns(IEnumerable<IGrouping<double, MetaColumn>> panelsGroupedByBulkheadHeight)
        {
            var separatedByConsecutiveness = new List<List<MetaColumn>>();

            foreach (var groupedPanels in panelsGroupedByBulkheadHeight)
            {
                var panels = groupedPanels.ToList();

                // Order by x
                panels.OrderBy(m => m.X);

                var currentPanelGroup = new List<MetaColumn>();

                // A single column is added as its own group directly, and empty groups add
                // nothing.
                if (panels.Count() > 1)
                {
                    // Split the group iterate through the grouped panels
                    for (int i = 0; i < panels.Count(); i++)
                    {
                        var panel = panels[i];
                        var panelRight = panel.X + ((panel as MetaPanel)?.Width ?? (panel as MetaVertical).Profile);
                        var nextPanel = i + 1 < panels.Count() ? panels[i + 1] : null;

                        currentPanelGroup.Add(panel);

                        if (nextPanel != null)
                        {
                            // Puts the next panel in a new group, there was a gap between the current panel and the next panel
                            if (!panelRight.AreApproximatelySame(nextPanel.X))
                            {
                                separatedByConsecutiveness.Add(currentPanelGroup.ToList());
                                currentPanelGroup.Clear();
                            }
                        }
                        else if (currentPanelGroup.Any())
                        {
                            // Adds the entire group and panels have not been split up to more individual groups
                            separatedByConsecutiveness.Add(currentPanelGroup.ToList());
                        }
                    }
                }
                else if (panels.Any())
                {
                    // Add the panel group, assume they're all consecutive
                    separatedByConsecutiveness.Add(panels.ToList());
                }
            }

            return separatedByConsecutiveness;
        }
        #endregion

        #region Shared 

        /// <summary>
        /// Produces one quadrilateral per top segment, hanging below the outline by the profile
        /// depth. Interior corners are mitred along the bisector of the two adjoining segments.
        /// </summary>
        internal void CreateHeadReceptorFragments(Point3D[] topPoints, FramingSystemComponent headAssembly, List<MetaHorizontalFragment> fragments)
        {
            double profile = headAssembly.Profile;

            for (int i = 0; i < topPoints.Length - 1; i++)
            {
                var currentTopPoint = topPoints[i];
                var nextTopPoint = topPoints[i + 1];
                var previousTopPoint = i > 0 ? topPoints[i - 1] : null;
                var nextNextTopPoint = i + 2 < topPoints.Length ? topPoints[i + 2] : null;

                // Shallow clone the points to start before shifting
                var currentFragmentPointA = (Point3D)currentTopPoint.Clone();
                var currentFragmentPointB = (Point3D)nextTopPoint.Clone();

                var vectorBetweenCurrentTopPointAndNextPoint = new Vector3D(currentTopPoint, nextTopPoint);
                var angle = vectorBetweenCurrentTopPointAndNextPoint.Angle;

                // Pitch shift, assume nothing to either side
                var shift = GeneratorHelpers.GetVerticalShiftLengthFromVector(profile, vectorBetweenCurrentTopPointAndNextPoint.Angle);

                if (previousTopPoint != null)
                {
                    var previousVector = new Vector3D(previousTopPoint, currentTopPoint);
                    var angleToPreviousTopPoint = previousVector.Angle;

                    // Shift upwards based on the y axis value necessary to have 90 degrees from the profile
                    var currentAngle = (Math.PI - (Math.Abs(angle) + Math.Abs(angleToPreviousTopPoint))) / 2;
                    // Sin shrinks as the corner sharpens, so the offset grows to keep the
                    // fragment's depth equal to the profile.
                    var length = profile / Math.Sin(currentAngle);

                    var shiftAngle = angle - currentAngle;
                    var currentShift = new Vector3D(Math.Cos(shiftAngle), Math.Sin(shiftAngle));
                    currentShift.Length = length;

                    Transformation currentShiftTransformation = new Transformation();
                    currentShiftTransformation.Translation(currentShift);
                    currentFragmentPointA.TransformBy(currentShiftTransformation);
                }
                else
                {
                    // An open start has no neighbour to mitre with, so it drops straight down by
                    // the slope-adjusted depth.
                    currentFragmentPointA.Y = currentFragmentPointA.Y - shift;
                }

                if (nextNextTopPoint != null)
                {
                    var nextNextVector = new Vector3D(nextTopPoint, nextNextTopPoint);
                    var angleToPreviousTopPoint = nextNextVector.Angle;

                    // Shift upwards based on the y axis value necessary to have 90 degrees from the profile
                    var currentAngle = (Math.PI - (Math.Abs(angle) + Math.Abs(angleToPreviousTopPoint))) / 2;
                    var length = profile / Math.Sin(currentAngle);

                    var shiftAngle = angleToPreviousTopPoint - currentAngle;
                    var currentShift = new Vector3D(Math.Cos(shiftAngle), Math.Sin(shiftAngle));
                    currentShift.Length = length;

                    Transformation currentShiftTransformation = new Transformation();
                    currentShiftTransformation.Translation(currentShift);
                    currentFragmentPointB.TransformBy(currentShiftTransformation);
                }
                else
                {
                    currentFragmentPointB.Y = currentFragmentPointB.Y - shift;
                }

                // Points go bottom-right, top-right, top-left, bottom-left and then close on a
                // copy of the first point, so the outline does not reuse one point instance at
                // both ends.
                var polygon = new Region(new LinearPath(new List<Point3D>() { currentFragmentPointB, nextTopPoint, currentTopPoint, currentFragmentPointA, (Point3D)currentFragmentPointB.Clone() }));
                var position = new Vector3D(currentFragmentPointA, currentFragmentPointB);
                var metaFragment = new MetaHorizontalFragment(polygon, position, TrianglePointDirection.NotATriangle);
                fragments.Add(metaFragment);
            }
        }
        /// <summary>
        /// Only receptor splice commands are applied. Each command's markers are recorded
        /// only if at least one splice actually happened.
        /// </summary>
        internal void SpliceFragments()
        {
            foreach (SpliceCommand splice in _elevation.Commands.OfType<SpliceCommand>().Where(sc => sc.Type == SpliceType.Receptor))
            {
                var spliceCommandMarkers = new SpliceCommandMarkers(splice.Id);

                if (SillWasSelectedForSplicing(splice))
                {
                    ApplyCommandToSillReceptor(splice, spliceCommandMarkers);
                }

                if (HeadWasSelectedForSplicing(splice))
                {
                    ApplyCommandToHeadReceptor(splice, spliceCommandMarkers);
                }

                if (spliceCommandMarkers.SpliceCenterPoints.Count > 0)
                {
                    _metadata.SpliceMarkers.Add(spliceCommandMarkers);
                }
            }
        }

        /// <summary>
        /// The sill splice returns early when no sill was built.
        /// </summary>
        private void ApplyCommandToSillReceptor(SpliceCommand splice, SpliceCommandMarkers spliceCommandMarkers)
        {
            // Only one sill receptor
            if (_metadata.SillReceptor == null)
                return;

            var spliceContainer = _metadata.SillReceptor.Assembly;
            var spliceConfigModel = _metadata.SillReceptor.Assembly.SpliceConfigurationModel;
            var gap = spliceConfigModel.BackMemberGap;

            if (splice.UsePosition)
            {
                // Apply to ALL receptor runs if the use position property on the command is true
                foreach (var receptor in _metadata.SillReceptor.ReceptorRuns)
                {
                    var spliceState = receptor.ReceptorFragments.Splice(splice.SplicePosition, spliceConfigModel.BackMemberGap, _metadata, spliceContainer, spliceCommandMarkers);
                    if (spliceState)
                    {
                        // A fixed position splices at most one run. The first run whose Splice
                        // reports success stops the search.
                        break;
                    }
                }
            }
            else
            {
                // Otherwise use relative positions to splice
                foreach (var location in splice.RelativeLocations)
                {
                    // A location whose target vertical or panel is not found is skipped silently.
                    if (TryGetSplicePoint(location, gap, out double spliceX, _metadata))
                        foreach (var receptor in _metadata.SillReceptor.ReceptorRuns)
                        {
                            var spliceState = receptor.ReceptorFragments.Splice(spliceX, spliceConfigModel.BackMemberGap, _metadata, spliceContainer, spliceCommandMarkers);
                            if (spliceState)
                            {
                                break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// The head splice mirrors the sill logic but applies to the head runs.
        /// </summary>
        private void ApplyCommandToHeadReceptor(SpliceCommand splice, SpliceCommandMarkers spliceCommandMarkers)
        {
            // Only one head receptor
            if (_metadata.HeadReceptor == null)
                return;

            MetaReceptor head = _metadata.HeadReceptor;

            var spliceContainer = head.Assembly;
            var spliceConfigModel = _metadata.HeadReceptor.Assembly.SpliceConfigurationModel;
            var gap = spliceConfigModel.BackMemberGap;

            if (splice.UsePosition)
            {
                // Apply to ALL receptor runs if the use position property on the command is true
                foreach (var receptor in _metadata.HeadReceptor.ReceptorRuns)
                {
                    var spliceState = receptor.ReceptorFragments.Splice(splice.SplicePosition, spliceConfigModel.BackMemberGap, _metadata, spliceContainer, spliceCommandMarkers);
                    if (spliceState)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Otherwise use relative positions to splice
                foreach (var location in splice.RelativeLocations)
                {
                    if (TryGetSplicePoint(location, gap, out double spliceX, _metadata))
                        foreach (var receptor in _metadata.HeadReceptor.ReceptorRuns)
                        {
                            var spliceState = receptor.ReceptorFragments.Splice(spliceX, spliceConfigModel.BackMemberGap, _metadata, spliceContainer, spliceCommandMarkers);
                            if (spliceState)
                            {
                                break;
                            }
                        }
                }
            }
        }

        internal static bool HeadWasSelectedForSplicing(SpliceCommand splice)
        {
            // A selection value of 0 means the sill and any positive value means the head, so one
            // command can select both.
            return splice.Selection.Any(sel => sel > 0);
        }

        internal static bool SillWasSelectedForSplicing(SpliceCommand splice)
        {
            return splice.Selection.Any(sel => sel == 0);
        }

        /// <summary>
        /// Converts a relative location to an X coordinate. Parameter T values of 0 and 1 on a
        /// vertical mean its outer edges, offset by half the gap. For example, a vertical at X 100
        /// with gap 0.25 and T 0 gives 99.875.
        /// </summary>
        internal static bool TryGetSplicePoint(RelativeLocation location, double gap, out double spliceX, ElevationMetadata _metadata)
        {
            if (location.Target == RelativeLocationTarget.Vertical)
            {
                var vertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == location.TargetNumber);
                if (vertical == null)
                {
                    spliceX = 0;
                    return false;
                }
                else if (location.T == 0)
                {
                    // Left edge of vertical with a gap
                    spliceX = vertical.X - gap / 2;
                }
                else if (location.T == 1)
                {
                    // Right edge of vertical with a gap
                    spliceX = (vertical.X + vertical.Profile) + gap / 2;
                }
                else
                {
                    // Position on the vertical, no gap is needed as it's t value used in joinery
                    spliceX = vertical.X + vertical.Profile * location.T;
                }
            }
            else
            {
                var panel = _metadata.Panels.FirstOrDefault(p => p.Number == location.TargetNumber);
                if (panel == null)
                {
                    spliceX = 0;
                    return false;
                }
                else
                {
                    // Position on the panel, no gap is needed as it's t value used in joinery
                    spliceX = panel.X + panel.Width * location.T;
                }
            }

            // Round to precision
            spliceX = Core.Util.MathEx.RoundToPrecision(spliceX, 5);
            return true;
        }

        /// <summary>
        /// Interleaves verticals and panels left to right, then drops entrance panels. It also
        /// drops door jambs when the system interrupts the sill at them, and drops non-jamb
        /// verticals inside entrances.
        /// </summary>
        private List<MetaColumn> GetMetaColumnsMinusEntrancePanels()
        {
            var verticals = _metadata.Verticals.ToList();
            var panels = _metadata.Panels;

            var columns = new List<MetaColumn>();

            // This assumes there is exactly one more vertical than panels. For example, three
            // panels give V0 P0 V1 P1 V2 P2 V3.
            for (int i = 0; i < _metadata.Panels.Count; i++)
            {
                // Ordered left to right
                columns.Add(verticals[i]);
                columns.Add(panels[i]);
            }

            var lastVertical = verticals.Last();
            columns.Add(lastVertical);

            for (int j = 0; j < columns.Count; j++)
            {
                var column = columns[j];

                // Remove any panels that are a part of entrances
                if (column is MetaPanel p && p.IsPartOfEntrance)
                {
                    columns.Remove(column as MetaPanel);
                    // Decrement index since a column was removed
                    j--;
                }
                else if (column is MetaVertical v)
                {
                    // Remove any verticals that should not be included in the length of the sill receptor, based on entrance information and whether the door jamb should be used
                    if ((v.IsDoorJamb && _framingSystem.DoorJambsInterruptContinuousSill) || (!v.IsDoorJamb && v.IsPartOfEntrance))
                    {
                        columns.Remove(v);
                        j--;
                    }
                }
            }

            return columns;
        }

        #endregion
        #endregion
    }
}
