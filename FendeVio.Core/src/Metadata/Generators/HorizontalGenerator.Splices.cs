using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public partial class HorizontalGenerator
    {
        /// <summary>
        /// Applies every Horizontal splice command to the pressure plate and face cover runs,
        /// then renumbers the fragments. Elevations with a punch opening, or with no framing
        /// system, are skipped entirely.
        /// </summary>
        internal void SplicePressurePlatesAndFaceCovers()
        {
            if (_framingSystem == null || _elevation.IsPunchOpening)
            {
                return;
            }

            //I don't know why an assembly would care about pp and fc splicing. Thus it'll simply deal with those SpliceCommands. Same for Transoms below.

            foreach (var splice in _elevation.Commands.OfType<SpliceCommand>().Where(sc => sc.Type == SpliceType.Horizontal))
            {
                var spliceCommandMarkers = new SpliceCommandMarkers(splice.Id.ToString());
                IEnumerable<MetaHorizontalRow> rows;

                // A selection holding exactly one -1 means all rows. Any other indexes are looked
                // up one by one, and out-of-range indexes become null and are filtered out below.
                if (splice.Selection.Count == 1 && splice.Selection.FirstOrDefault() == -1)
                {
                    rows = _metadata.HorizontalRows;
                }
                else
                {
                    rows = splice.Selection.Select(i => _metadata.HorizontalRows.ElementAtOrDefault(i));
                }

                foreach (var row in rows.Where(r => r != null))
                {
                    // A null SplicePressurePlates or SpliceFaceCovers flag counts as true, so
                    // commands that never set it still splice.
                    if (_framingSystem.HasPressurePlates && (splice.SplicePressurePlates ?? true))
                    {
                        SplicePressurePlates(row, splice, spliceCommandMarkers);
                    }

                    if (_framingSystem.HasFaceCovers && (splice.SpliceFaceCovers ?? true))
                    {
                        SpliceFaceCovers(row, splice, spliceCommandMarkers);
                    }
                }

                // Horizontal commands always add their marker set, even when it is empty.
                // SpliceHorizontals adds its set only when it holds points.
                _metadata.SpliceMarkers.Add(spliceCommandMarkers);
            }

            // Renumbering has to run after all commands have been applied, because SpliceRun
            // appends pieces out of order. Indexes run on across all runs of a row and restart at
            // 0 for each row, so they are unique only within a row.
            if (_framingSystem.HasPressurePlates)
            {
                foreach (var row in _metadata.HorizontalRows)
                {
                    var fragmentIndex = 0;

                    foreach (var ppRun in row.PressurePlateRuns)
                    {
                        // Runs are numbered in list order and are not sorted against each other. A
                        // fragment's index is ordered by X only within its own run.
                        ppRun.Fragments.Sort((x, y) => x.Region.GetMinX().CompareTo(y.Region.GetMinX()));

                        foreach (var fragment in ppRun.Fragments)
                        {
                            fragment.FragmentIndex = fragmentIndex;
                            fragmentIndex++;
                        }
                    }
                }
            }

            if (_framingSystem.HasFaceCovers)
            {
                foreach (var row in _metadata.HorizontalRows)
                {
                    var fragmentIndex = 0;

                    foreach (var fcRun in row.FaceCoverRuns)
                    {
                        fcRun.Fragments.Sort((x, y) => x.Region.GetMinX().CompareTo(y.Region.GetMinX()));

                        foreach (var fragment in fcRun.Fragments)
                        {
                            fragment.FragmentIndex = fragmentIndex;
                            fragmentIndex++;
                        }
                    }
                }
            }
        }

        private void SplicePressurePlates(MetaHorizontalRow row, SpliceCommand splice, SpliceCommandMarkers spliceCommandMarkers)
        {
            if (splice.UsePosition)
            {
                foreach (var ppRun in row.PressurePlateRuns)
                {
                    var assembly = ppRun.Assembly;

                    var ppGap = assembly.SpliceConfigurationModel.PressurePlateGap;
                    var ppOffset = assembly.SpliceConfigurationModel.PressurePlateOffset;

                    // SplicePosition is used as-is here. The relative path instead resolves an X
                    // through TryGetSplicePoint for every run, using that run's own gap.
                    SpliceRun(splice.SplicePosition, ppGap, ppOffset, assembly.Profile, ppRun.Fragments, spliceCommandMarkers);
                }
            }
            else
            {
                foreach (var location in splice.RelativeLocations)
                {
                    AddSplicesToPressurePlateRunsByRelativeLocation(location, row.PressurePlateRuns, spliceCommandMarkers);
                }
            }
        }

        private void SpliceFaceCovers(MetaHorizontalRow row, SpliceCommand splice, SpliceCommandMarkers spliceCommandMarkers)
        {

            if (splice.UsePosition)
            {
                foreach (var fcRun in row.FaceCoverRuns)
                {
                    var assembly = fcRun.Assembly;
                    var fcGap = assembly.SpliceConfigurationModel.FaceCoverGap;
                    var fcOffset = assembly.SpliceConfigurationModel.FaceCoverOffset;
                  
                    SpliceRun(splice.SplicePosition, fcGap, fcOffset, assembly.Profile, fcRun.Fragments, spliceCommandMarkers);
                }

            }
            else
            {
                foreach (var location in splice.RelativeLocations)
                {
                    AddSplicesToFaceCoverRunsByRelativeLocation(location, row.FaceCoverRuns, spliceCommandMarkers);
                }
            }
        }

        /// <summary>
        /// Cuts one run at one splice position and replaces the fragment that spans the cut with
        /// the pieces left after removing a gap-wide notch. Only the first fragment whose X range
        /// strictly contains the cut is cut; a cut that lands exactly on a fragment edge or outside
        /// every fragment changes nothing and adds no marker.
        /// </summary>
        private void SpliceRun(double spliceCenterX, double gap, double offset, double assemblyProfile, List<MetaHorizontalFragment> fragments, 
                               SpliceCommandMarkers spliceCommandMarkers)
        {
            //Were the specified point is, locate any horizontal fragment across it, and if that bottom rail or PP Fragment for example, then splice it. 
            //Ignore if a splice is going over a different assembly's fragment. 
            
            var spliceX = spliceCenterX + offset + -(gap / 2);
            var vSplice = new LinearPath(new [] { new Point3D(spliceX, 0), new Point3D(spliceX, this._metadata.FrameHeight) });
            // The test uses the shifted cut line (center + offset - gap/2), not the splice center.
            // For example, center 100, offset 0 and gap 0.25 give spliceX 99.875, so a fragment
            // ending at 99.9 is still cut even though it does not reach the center.
            var workingFragment = fragments.FirstOrDefault(f => f.Region.GetMinX() < spliceX && f.Region.GetMaxX() > spliceX);

            if (workingFragment != null)
            {
                //When spliceCommandMarkers are being drawn, they are drawn on the horizontal line at the y of the fragment 
                //and move to the right or left by gap/2. The problem is that if parent assembly doesn't have a splice it's possible
                //that the marker doesn't have a y point, because the splice doesn't happen on the fragment being tested. 
                //So the approach is to find the splice marker on material that has the splice. 
                //We know if the previous code found a section of material that has a splice, but the spliceX matches this running at an angle.
                //However we can project the spliceX onto top and bottom lines of the fragment and that will give us the y for the marker
                var s = workingFragment;
                var revisedSplice = new LinearPath(new[] { new Point3D(spliceCenterX, 0), new Point3D(spliceCenterX, this._metadata.FrameHeight) });
                var revisedFragmentBottomPoints = s.LeftPoints.Last();
                var revisedFragmentTopPoints = s.RightPoints.Last();
                var revisedFragment = new LinearPath(new[] { revisedFragmentBottomPoints, revisedFragmentTopPoints });

                // If the shifted cut line misses the fragment's end segment, the method leaves the
                // run untouched and records no marker for it.
                var intersections = revisedFragment.IntersectWith(vSplice);
                if (intersections.Length < 1)
                {
                    return;
                }
                
                // The marker Y comes from where the unshifted center line meets the end segment,
                // raised by half the profile so the marker sits mid-depth on the member. If the
                // center line misses that segment, no marker is added, but the cut still goes
                // ahead.
                var bottomX = revisedFragment.IntersectWith(revisedSplice).FirstOrDefault()?.Y;
                var gammaGap = assemblyProfile / 2;

                double? markerY = bottomX != null ? bottomX + gammaGap : null;
                if (markerY.HasValue)
                {
                    spliceCommandMarkers.AddIfNotDuplicate(new Point3D(spliceCenterX, markerY.Value));
                }

                //hSplice exists at the splice position, but angular fragments will move the vertical splice 
                //after being intersected so we need to find the new location of gap/2
                var hSplice = intersections.First();
                // The far corner of the notch is the intersection point moved by the full gap
                // along the fragment direction. On a sloped fragment the notch therefore follows
                // the slope instead of lying flat.
                var clonedHSplice = (Point3D)hSplice.Clone();
                GeneratorHelpers.TransformPointOnAngleAxis(workingFragment.Direction.Angle, gap, clonedHSplice);

                //then, move that point down by the extrusion profile of this assembly, located at the angle of the fragment direction - 90°
                var extrusionDirection = new Vector3D(workingFragment.Direction.Y, -workingFragment.Direction.X);
                var fragmentLowerRight = (Point3D)clonedHSplice.Clone();
                // Both lower corners are pushed by the profile depth at right angles to the
                // fragment direction, so the notch spans the member's full depth. The four points,
                // closed back on hSplice, have to form a simple region for Region.Difference.
                GeneratorHelpers.TransformPointOnAngleAxis(extrusionDirection.Angle, -assemblyProfile, fragmentLowerRight);

                var fragmentLowerLeft = (Point3D)hSplice.Clone();
                GeneratorHelpers.TransformPointOnAngleAxis(extrusionDirection.Angle, -assemblyProfile, fragmentLowerLeft);

                //if we've done our job correctly, this should intersect the relation of the fragment (bottom) at the correct spot
                var workingSplice = new Region(new LinearPath(new[] { hSplice, clonedHSplice, fragmentLowerRight, fragmentLowerLeft, hSplice }));

                // New pieces are appended to the end of the list, so the order is no longer by X.
                // The numbering passes in SplicePressurePlatesAndFaceCovers sort by MinX before
                // they assign indexes. The pieces get NotATriangle whatever the source fragment
                // had.
                foreach (var region in Region.Difference(workingFragment.Region, workingSplice))
                {
                    fragments.Add(new MetaHorizontalFragment(region, workingFragment.Direction, TrianglePointDirection.NotATriangle));
                }

                // The original is removed only after its pieces are added. If the notch covers the
                // whole fragment, Difference returns nothing and the fragment simply disappears.
                fragments.Remove(workingFragment);
            }
        }

        private void AddSplicesToFaceCoverRunsByRelativeLocation(RelativeLocation location, List<FaceCoverRun> fcRuns, SpliceCommandMarkers spliceCommandMarkers)
        {
            foreach (var thisFcRun in fcRuns)
            {
                var assembly = thisFcRun.Assembly;
                var gap = assembly.SpliceConfigurationModel.FaceCoverGap;
                var offset = assembly.SpliceConfigurationModel.FaceCoverOffset;
            
                // Runs for which no splice point can be resolved are skipped without error.
                if (MetaReceptorGenerator.TryGetSplicePoint(location, gap, out double splicePointX, _metadata))
                {
                    SpliceRun(splicePointX, gap, offset, assembly.Profile, thisFcRun.Fragments, spliceCommandMarkers);
                }
            }
        }

        private void AddSplicesToPressurePlateRunsByRelativeLocation(RelativeLocation location, List<PressurePlateRun> ppRuns, SpliceCommandMarkers spliceCommandMarkers)
        {
            foreach (var ppRun in ppRuns)
            {
                var assembly = ppRun.Assembly;

                var gap = assembly.SpliceConfigurationModel.PressurePlateGap;
                var offset = assembly.SpliceConfigurationModel.PressurePlateOffset;
             
                if (MetaReceptorGenerator.TryGetSplicePoint(location, gap, out double splicePointX, _metadata))
                {
                    SpliceRun(splicePointX, gap, offset, assembly.Profile, ppRun.Fragments, spliceCommandMarkers);
                }
            }
        }

        /// <summary>
        /// Splices pp, fc and back members for a head or sill director
        /// If a sill=splice is selected it will splice any head or sill assemblies in the Back Member or FC/PP Context. 
        /// </summary>
        internal void SpliceHorizontals()
        {
            if (_framingSystem == null)
            {
                return;
            }

            foreach (var splice in _elevation.Commands.OfType<SpliceCommand>().Where(sc => sc.Type == SpliceType.SillHead))
            {
                var spliceCommandMarkers = new SpliceCommandMarkers(splice.Id.ToString());

                if (splice.UsePosition)
                {
                    if (MetaReceptorGenerator.SillWasSelectedForSplicing(splice))
                    {
                        if (_framingSystem.HasFaceCovers && (splice.SpliceFaceCovers ?? true))
                        {
                            // ToList takes a snapshot so the enumeration no longer depends on the
                            // queries while SpliceRun edits the fragment lists.
                            foreach (var item in _metadata.HorizontalRows.Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Sill)).SelectMany(h => h.FaceCoverRuns).ToList())
                            {
                                var assembly = item.Assembly;
                                var fcGap = assembly.SpliceConfigurationModel.FaceCoverGap;
                                var fcOffset = assembly.SpliceConfigurationModel.FaceCoverOffset;
                            
                                SpliceRun(splice.SplicePosition, fcGap, fcOffset, assembly.Profile, item.Fragments, spliceCommandMarkers);
                            }
                        }

                        if (_framingSystem.HasPressurePlates && (splice.SplicePressurePlates ?? true))
                        {
                            foreach (var item in _metadata.HorizontalRows.Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Sill)).SelectMany(h => h.PressurePlateRuns).ToList())
                            {
                                var assembly = item.Assembly;

                                var ppGap = assembly.SpliceConfigurationModel.PressurePlateGap;
                                var ppOffset = assembly.SpliceConfigurationModel.PressurePlateOffset;
                             
                                SpliceRun(splice.SplicePosition, ppGap, ppOffset, assembly.Profile, item.Fragments,  spliceCommandMarkers);
                            }
                        }

                        /* This is a repetition of the pp/fc code above but for back members. It is driven by thes sill assemblies.
                         * Otherwise for simplicity sake it is the same */
                        foreach (var assembly in _metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Sill).Distinct())
                        {
                            var gap = assembly.Assembly.SpliceConfigurationModel.BackMemberGap;

                            // The scan runs over a copy because SpliceRun changes
                            // BackMemberFragments. The break stops after one cut, since the
                            // original fragment list is now stale.
                            foreach (var fragment in assembly.BackMemberFragments.ToList())
                            {
                                var fragmentBounds = fragment.Region;
                                // This pre-check uses the unshifted position, while SpliceRun
                                // tests the gap-shifted X. A cut near a fragment edge can pass
                                // here and then find no fragment inside SpliceRun.
                                if (fragmentBounds.GetMinX() < splice.SplicePosition && fragmentBounds.GetMaxX() > splice.SplicePosition)
                                {
                                    SpliceRun(splice.SplicePosition, gap, 0, assembly.Assembly.Profile, assembly.BackMemberFragments, spliceCommandMarkers);
                                    break;
                                }
                            }
                        }
                    }

                    if (MetaReceptorGenerator.HeadWasSelectedForSplicing(splice))
                    {
                        if (_framingSystem.HasFaceCovers && (splice.SpliceFaceCovers ?? true))
                        {
                            foreach (var item in _metadata.HorizontalRows.Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Head)).SelectMany(h => h.FaceCoverRuns).ToList())
                            {
                                var assembly = item.Assembly;
                                var fcGap = assembly.SpliceConfigurationModel.FaceCoverGap;
                                var fcOffset = assembly.SpliceConfigurationModel.FaceCoverOffset;
                               
                                SpliceRun(splice.SplicePosition, fcGap, fcOffset, assembly.Profile, item.Fragments, spliceCommandMarkers);
                            }
                        }

                        if (_framingSystem.HasPressurePlates && (splice.SplicePressurePlates ?? true))
                        {
                            foreach (var item in _metadata.HorizontalRows.Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Head)).SelectMany(h => h.PressurePlateRuns).ToList())
                            {
                                var assembly = item.Assembly;

                                var ppGap = assembly.SpliceConfigurationModel.PressurePlateGap;
                                var ppOffset = assembly.SpliceConfigurationModel.PressurePlateOffset;

                                SpliceRun(splice.SplicePosition, ppGap, ppOffset, assembly.Profile, item.Fragments, spliceCommandMarkers);
                                
                            }
                        }

                        /* This is a repetition of the pp/fc code above but for back members. It is driven by thes head assemblies.
                         * Otherwise for simplicity sake it is the same */
                        foreach (var assembly in _metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Head).Distinct())
                        {
                            var gap = assembly.Assembly.SpliceConfigurationModel.BackMemberGap;

                            foreach (var fragment in assembly.BackMemberFragments.ToList())
                            {
                                var fragmentBounds = fragment.Region;
                                if (fragmentBounds.GetMinX() < splice.SplicePosition && fragmentBounds.GetMaxX() > splice.SplicePosition)
                                {
                                    SpliceRun(splice.SplicePosition, gap, 0, assembly.Assembly.Profile, assembly.BackMemberFragments, spliceCommandMarkers);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a measured position, relative locations are required. A null value
                    // here is treated as a broken command rather than being skipped.
                    if (splice.RelativeLocations == null)
                    {
                        throw new InvalidOperationException("RelativeLocations should not be null when not using a measured position.");
                    }

                    foreach (var location in splice.RelativeLocations)
                    {
                        if (MetaReceptorGenerator.SillWasSelectedForSplicing(splice))
                        {
                            var sillRows = _metadata.HorizontalRows
                                .Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Sill));

                            if (_framingSystem.HasFaceCovers && (splice.SpliceFaceCovers ?? true))
                            {
                                foreach (var row in sillRows)
                                {
                                    AddSplicesToFaceCoverRunsByRelativeLocation(location, row.FaceCoverRuns, spliceCommandMarkers);
                                }
                            }

                            if (_framingSystem.HasPressurePlates && (splice.SplicePressurePlates ?? true))
                            {
                                foreach (var row in sillRows)
                                {
                                    AddSplicesToPressurePlateRunsByRelativeLocation(location, row.PressurePlateRuns, spliceCommandMarkers);
                                }
                            }

                            // The first lookup, with gap 0, only finds which back member fragment
                            // the location falls in. The point is then resolved again with that
                            // assembly's BackMemberGap before cutting, because the resolved X can
                            // depend on the gap.
                            var gap = 0.0;
                         
                            if (MetaReceptorGenerator.TryGetSplicePoint(location, gap, out double splicePointX, _metadata))
                            {
                                /* This is a repetition of the pp/fc code above but for back members. It is driven by thes sill/head assemblies.
                                * Otherwise for simplicity sake it is the same */
                                foreach (var assembly in _metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Sill).Distinct())
                                {
                                    foreach (var fragment in assembly.BackMemberFragments.ToList())
                                    {
                                        var fragmentBounds = fragment.Region;

                                        // Inside this loop splicePointX is overwritten by the
                                        // gap-specific lookup. Later assemblies are therefore
                                        // tested against the value from the last lookup, not the
                                        // gap-0 value.
                                        if (fragmentBounds.GetMinX() < splicePointX && fragmentBounds.GetMaxX() > splicePointX)
                                        {
                                            gap = assembly.Assembly.SpliceConfigurationModel.BackMemberGap;

                                            if (MetaReceptorGenerator.TryGetSplicePoint(location, gap, out splicePointX, _metadata))
                                            {
                                                SpliceRun(splicePointX, gap, 0, assembly.Assembly.Profile, assembly.BackMemberFragments, spliceCommandMarkers);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (MetaReceptorGenerator.HeadWasSelectedForSplicing(splice))
                        {
                            var headRows = _metadata.HorizontalRows.Where(r => r.Horizontals.Any(h => h.Assembly.Type == AssemblyType.Head));

                            if (_framingSystem.HasFaceCovers && (splice.SpliceFaceCovers ?? true))
                            {
                                foreach (var row in headRows)
                                {
                                    AddSplicesToFaceCoverRunsByRelativeLocation(location, row.FaceCoverRuns, spliceCommandMarkers);
                                }
                            }

                            if (_framingSystem.HasPressurePlates && (splice.SplicePressurePlates ?? true))
                            {
                                foreach (var row in headRows)
                                {
                                    AddSplicesToPressurePlateRunsByRelativeLocation(location, row.PressurePlateRuns, spliceCommandMarkers);
                                }
                            }

                            var gap = 0.0;
                         
                            if (MetaReceptorGenerator.TryGetSplicePoint(location, gap, out double splicePointX, _metadata))
                            {
                                /* This is a repetition of the pp/fc code above but for back members. It is driven by thes head assemblies.
                                * Otherwise for simplicity sake it is the same */
                                foreach (var assembly in _metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.Assembly.Type == AssemblyType.Head).Distinct())
                                {
                                    foreach (var fragment in assembly.BackMemberFragments.ToList())
                                    {
                                        var fragmentBounds = fragment.Region;

                                        if (fragmentBounds.GetMinX() < splicePointX && fragmentBounds.GetMaxX() > splicePointX)
                                        {
                                            gap = assembly.Assembly.SpliceConfigurationModel.BackMemberGap;

                                            if (MetaReceptorGenerator.TryGetSplicePoint(location, gap, out splicePointX, _metadata))
                                            {
                                                SpliceRun(splicePointX, gap, 0, assembly.Assembly.Profile, assembly.BackMemberFragments, spliceCommandMarkers);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Head/sill commands that produce no marker points are left out of SpliceMarkers.
                if (spliceCommandMarkers.SpliceCenterPoints.Count > 0)
                {
                    _metadata.SpliceMarkers.Add(spliceCommandMarkers);
                }
            }
        }

        /// <summary>
        /// Holds the marker points for one splice command, keyed by the command Id as a string.
        /// Several runs and rows can add points to the same instance.
        /// </summary>
        public class SpliceCommandMarkers
        {
            public SpliceCommandMarkers(string parentId)
            {
                this.ParentId = parentId;
            }

            public string ParentId { get; private set; }

            public List<Point3D> SpliceCenterPoints { get; set; } = new List<Point3D>();

            /// <summary>
            /// Duplicates are found with Point3D equality through List.Contains. The same center
            /// and Y reached from two runs is stored once, but points that differ by any
            /// floating-point amount are both kept.
            /// </summary>
            public void AddIfNotDuplicate(Point3D point)
            {
                if (!this.SpliceCenterPoints.Contains(point))
                {
                    this.SpliceCenterPoints.Add(point);
                }
            }
        }
    }
}
