/*
 * Computes the framing geometry of each vertical in an elevation's metadata. It sets where each
 * vertical starts and ends from receptor trims, caulk joints and panel tops, and cuts each
 * vertical's back-member runs around horizontals that continue across it and around merged panel
 * spans. From those runs it builds back-member, pressure-plate and face-cover fragments, then
 * splits those fragments at the elevation's vertical splice commands. Every method changes the
 * MetaVertical objects held in the shared ElevationMetadata. The fragment builders read
 * BackMemberRuns, so DefineBackMemberRuns must run first, and SpliceFragments only has fragments
 * to split once the builders have run.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    public class VerticalGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        /// <summary>
        /// A null framing system sends DefineVerticalYValues down the same simplified path as a
        /// punch opening, and makes SpliceFragments skip pressure plates and face covers.
        /// </summary>
        private FramingSystem? _framingSystem;
        private SharedGenerator _sharedGenerator;
        private readonly IErrorLogger _errorLogger;

        public VerticalGenerator(Elevation elevation, FramingSystem? framingSystem, ElevationMetadata metadata, IErrorLogger errorLogger)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
            _sharedGenerator = new SharedGenerator();
            _errorLogger = errorLogger;
        }

        public void DefineVerticalYValues()
        {
            //
            // Here we define the Elevation-level value for where framing members will begin and end
            // for Receptor Runs and Verticals. 
            //
            // This method should not be concerned with InsideAligns and OutsideAlign for windows or doors,
            // as they are defined from the user's perspective in their specifications. 
            //
            if (_elevation.IsPunchOpening || _framingSystem == null)
            {
                // Y stacks the bottom trim, caulk joint and bulkhead height already stored on the
                // vertical. Only the outermost verticals get a TopY here: vertical 0 takes it from
                // panel 1, and vertical N takes it from panel N when there are N panels. Each
                // subtracts its top caulk joint and top receptor trim. The matching panel must
                // exist, because the dereference assumes it is non-null.
                foreach (var vertical in _metadata.Verticals)
                {
                    vertical.Y = vertical.BottomReceptorTrim + vertical.BottomCaulkJoint + vertical.BulkheadHeight;
                    if (vertical.VerticalNumber == 0)
                    {
                        vertical.TopY = _metadata.Panels.FirstOrDefault(p => p.Number == vertical.VerticalNumber + 1)!.TopY - vertical.TopCaulkJoint - vertical.TopReceptorTrim;
                    }
                    else if (vertical.VerticalNumber == _metadata.Panels.Count())
                    {
                        vertical.TopY =
                            _metadata.Panels.FirstOrDefault(p => p.Number == vertical.VerticalNumber)!.TopY - vertical.TopCaulkJoint - vertical.TopReceptorTrim;
                    }
                }
                // Returning here skips the receptor-trim logic below, so the trims already on
                // these verticals are used unchanged.
                return;
            }

            //Before proceeding, we need to compensate for varying test method requirements to Verifications
            ReceptorAssembly headReceptor = (ReceptorAssembly)GetDefaultAssemblyByType(_framingSystem!, AssemblyType.ContinuousHead);
            ReceptorAssembly sillReceptor = (ReceptorAssembly)GetDefaultAssemblyByType(_framingSystem!, AssemblyType.ContinuousSill);

            // A trim applies only when the system has that continuous receptor. A missing receptor
            // or trim value counts as 0.
            double bottomReceptorTrim = _framingSystem!.HasContinuousSill ? sillReceptor?.VerticalTrim ?? 0 : 0;
            double topReceptorTrim = _framingSystem.HasContinuousHead ? headReceptor?.VerticalTrim ?? 0 : 0;

            foreach (var vertical in _metadata.Verticals)
            {
                // Every vertical is first reset to the system-wide trims, so the exceptions below
                // zero them out freshly on each run.
                vertical.BottomReceptorTrim = bottomReceptorTrim;
                vertical.TopReceptorTrim = topReceptorTrim;
                // For an entrance vertical, the sill trim is dropped when door jambs interrupt the
                // sill. It is also dropped when wall jambs interrupt the sill and this is the
                // first vertical (number 0) or the last one (the highest number).
                if (vertical.IsPartOfEntrance)
                {
                    if (_framingSystem.DoorJambsInterruptContinuousSill || 
                        (_framingSystem.WallJambsInterruptContinuousSill && (vertical.VerticalNumber == 0 || vertical.VerticalNumber == _metadata.Verticals.Max(x => x.VerticalNumber))))
                    {
                        vertical.BottomReceptorTrim = 0;
                    }
                }


                //If it's an Entrance framing member and *not* a DoorJamb, the BottomReceptorTrim is zero
                if (vertical.IsPartOfEntrance && !vertical.IsDoorJamb)
                {
                    // Together with the check above, an entrance vertical keeps the sill trim only
                    // if it is a door jamb and neither interruption rule applies.
                    vertical.BottomReceptorTrim = 0;
                }

                //Do the same for the TopReceptorTrim
                if ((vertical.IsPartOfEntrance && _framingSystem.DoorJambsInterruptContinuousHead) ||
                    (_framingSystem.WallJambsInterruptContinuousHead && (vertical.VerticalNumber == 0 || vertical.VerticalNumber == _metadata.Verticals.Max(x => x.VerticalNumber))))
                {
                    // This runs for entrance verticals when door jambs interrupt the head. It also
                    // runs for the first or last vertical, entrance or not, when wall jambs
                    // interrupt the head.
                    vertical.TopReceptorTrim = 0;
                }

                // An extending entrance vertical starts above the door frame. For example, a door
                // height of 84 with a door header profile of 2 gives Y = 86; with no door header the
                // frame's default profile is used.
                if (vertical.IsExtendingEntrance)
                {
                    // An extending entrance vertical must carry its Entrance, because that
                    // reference is dereferenced without a check.
                    var doorFrame = vertical.Entrance!.DoorFrame;
                    double translateDistance = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorHeader) != null ? doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorHeader)!.Profile : doorFrame.DefaultProfile;
                    vertical.Y = doorFrame.Height + translateDistance;
                    // Zeroing the caulk joint keeps the caulk-joint step below, which needs a
                    // positive value, from replacing this door-frame Y.
                    vertical.BottomCaulkJoint = 0;
                }
                // Non-entrance verticals, and door jambs standing on an uninterrupted continuous
                // sill, start at their bottom caulk joint: a joint of 0.25 gives Y = 0.25. When
                // the joint is zero, Y keeps whatever value it already had.
                if (!vertical.IsPartOfEntrance || (vertical.IsDoorJamb && _framingSystem.HasContinuousSill && !_framingSystem.DoorJambsInterruptContinuousSill))
                {
                    if (vertical.BottomCaulkJoint > 0)
                    {
                        vertical.Y = vertical.BottomCaulkJoint;
                    }
                }
                var topCaulkJoint = vertical.TopCaulkJoint;

                // TopY is the higher of the two flanking panels' TopY, minus the top caulk joint,
                // and a missing panel counts as 0. For vertical 2 with panel 2 at 120, panel 3 at
                // 100 and a caulk joint of 0.25, TopY is 119.75. Vertical 0 has no panel 0, so it
                // takes its value from panel 1.
                vertical.TopY = Math.Max((_metadata.Panels.FirstOrDefault(p => p.Number == vertical.VerticalNumber)?.TopY - topCaulkJoint) ?? 0.0,
                                         (_metadata.Panels.FirstOrDefault(p => p.Number == vertical.VerticalNumber + 1)?.TopY - topCaulkJoint) ?? 0.0);
            }
        }

        /// <summary>
        /// Builds one back-member fragment per back-member run. It only does this for verticals
        /// that have no fragments yet and are not fully merged, so calling it again does not
        /// duplicate fragments.
        /// </summary>
        public void CreateBackMemberFragments()
        {
            foreach (var vertical in _metadata.Verticals.Where(v => (v.BackMemberFragments == null || v.BackMemberFragments.Count() == 0) && !v.IsFullyMerged))
            {
                foreach (var run in vertical.BackMemberRuns)
                {
                    var region = run.Region;
                    if (region is null)
                    {
                        // This leaves the whole method, not just the current vertical, so every
                        // later run and vertical is left without fragments.
                        return;
                    }
                    var fragment = new MetaVerticalFragment(region);
                    vertical.BackMemberFragments.Add(fragment);
                }
            }
        }
        /// <summary>
        /// Returns the framing system's assembly of the given type with Order 0. If there is none,
        /// it builds a new one through AssemblyFactory without adding it to the system, so each
        /// such call returns a separate instance. That instance gets a profile of 0 for a Sill and
        /// the system's profile for any other type.
        /// </summary>
        private FramingSystemComponent GetDefaultAssemblyByType(FramingSystem framingSystem, AssemblyType assemblyType)
        {
            FramingSystemComponent? component = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);
            if (component == null)
            {
                component = (FramingSystemComponent) AssemblyFactory.Create(assemblyType);
                if (assemblyType == AssemblyType.Sill)
                {
                    component.Profile = 0;
                }
                else
                {
                    component.Profile = framingSystem.Profile;
                }
            }
            return component;
        }

        /// <summary>
        /// Gives each vertical a single run spanning its whole region, but only if it has no runs
        /// yet and its region has at least one contour. Interior verticals are then cut around
        /// shared horizontals first and merged spans second.
        /// </summary>
        internal void DefineBackMemberRuns()
        {
            foreach (var vertical in _metadata.Verticals)
            {
                if (vertical.BackMemberRuns.Count == 0 && vertical.Region is not null && vertical.Region.ContourList.Count >= 1)
                {
                    vertical.BackMemberRuns.Add(new MullionRun(vertical.Region));
                }
            }

            // Punch openings keep their full runs with no cutting.
            if (_elevation.IsPunchOpening)
            {
                return;
            }

            // Vertical n sits between panels n and n+1, so this filter keeps only the interior
            // verticals that have a panel on both sides.
            foreach (var vertical in _metadata.Verticals.Where(v => v.VerticalNumber > 0 && v.VerticalNumber < _elevation.NumberOfPanels))
            {
                RemoveVerticalSectionIntersectingHorizontalsSharingGroupId(vertical);
                RemoveVerticalSectionInsideOfMergeCommands(vertical);
            }
        }

        private void RemoveVerticalSectionIntersectingHorizontalsSharingGroupId(MetaVertical vertical)
        {

            //Find horizontals that have the same GroupId in the same Panels to the vertical is found in
            var hGroups = _metadata.Panels
                                   .Where(p => p.Number == vertical.VerticalNumber || p.Number == vertical.VerticalNumber + 1)
                                   .SelectMany(p => p.Horizontals)
                                   .GroupBy(h => h.HorizontalGroupId);

            // A group with more than one horizontal across the two flanking panels is a horizontal
            // that continues across this vertical. The first member of each such group stands for
            // it.
            List<MetaHorizontal> sharedHorizontals = new();
            foreach (var horizontalGroup in hGroups)
            {
                if (horizontalGroup.Count() > 1)
                {
                    sharedHorizontals.Add(horizontalGroup.FirstOrDefault()!);
                }
            }

            if (sharedHorizontals.Count() > 0)
            {
                // Horizontals are processed from the lowest Y upward.
                sharedHorizontals = sharedHorizontals.OrderBy(c => c.Y).ToList();

                foreach (MetaHorizontal metaHorizontal in sharedHorizontals)
                {
                    // Indexing, instead of foreach, lets the loop replace runs in place and append
                    // new ones. Count is read again on each pass, so appended runs are visited in
                    // turn.
                    for (int i = 0; i < vertical.BackMemberRuns.Count; i++)
                    {
                        var run = vertical.BackMemberRuns[i];

                        //Check for bindingRecep intersection to correct the height of a transom
                        //if the bindingRecep of the vert exceeds the transom.
                        foreach (var fragment in metaHorizontal.BackMemberFragments)
                        {
                            // Only runs that overlap one of the horizontal's back-member fragments
                            // are cut.
                            if (Region.Intersection(run.Region, fragment.Region).Length != 0)
                            {
                                //So now we have the mullions that run from the existing to the fragment
                                //we can do two things - if we're checking for a HT AND we have a continuous head,
                                //then we need to adjust the mullion height
                                if (metaHorizontal.Assembly.Type == AssemblyType.HeadTransom || metaHorizontal.Assembly.Type == AssemblyType.EntranceHeadTransom)
                                {
                                    // Where the run reaches a head transom and the system has a
                                    // continuous head, the area overlapping head receptor
                                    // fragments is taken off the run. Each receptor region is
                                    // regenerated at a 0.01 tolerance first. Any exception from
                                    // these geometry calls is ignored, and the next receptor
                                    // fragment is tried.
                                    if (_framingSystem.HasContinuousHead)
                                    {
                                        foreach (var headReceptorFragment in _metadata.HeadReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments))
                                        {
                                            try
                                            {
                                                headReceptorFragment.Region.Regen(.01);
                                                if (Region.Intersection(run.Region, headReceptorFragment.Region).Length != 0)
                                                {
                                                    //we have to remove this intersecting area from the instersecting run
                                                    var result = Region.Difference(run.Region, headReceptorFragment.Region);
                                                    if (result.Length != 0)
                                                    {
                                                        // Only the first piece of the difference is kept as
                                                        // the run's new region.
                                                        run.Region = result[0];
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }

                                    }
                                }

                                if (metaHorizontal.Assembly.Type == AssemblyType.SillTransom)
                                {
                                    // This does the same for sill transoms against continuous sill
                                    // receptor fragments. These geometry calls have no exception
                                    // handling.
                                    if (_framingSystem.HasContinuousSill)
                                    {
                                        foreach (var sillReceptorFragment in _metadata.SillReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments))
                                        {
                                            if (Region.Intersection(run.Region, sillReceptorFragment.Region).Length != 0)
                                            {
                                                //we have to remove this intersecting area from the instersecting run
                                                var result = Region.Difference(run.Region, sillReceptorFragment.Region);
                                                if (result.Length != 0)
                                                {
                                                    run.Region = result[0];
                                                }
                                            }
                                        }
                                    }
                                }

                                // Subtracting the horizontal's fragment splits the run. For a run
                                // from 0 to 120 crossed by a fragment from 60 to 62, the pieces
                                // are 0 to 60 and 62 to 120. An empty result leaves the run
                                // unchanged.
                                var differenceResults = Region.Difference(run.Region, fragment.Region);
                                if (differenceResults.Length == 1)
                                {
                                    vertical.BackMemberRuns[i] = new MullionRun(differenceResults[0]);
                                }
                                else if (differenceResults.Length > 1)
                                {
                                    // The first piece replaces the run at its own index. The other
                                    // pieces are regenerated at 0.01 and appended.
                                    vertical.BackMemberRuns[i] = new MullionRun(differenceResults[0]);
                                    for (int j = 1; j < differenceResults.Length; j++)
                                    {
                                        differenceResults[j].Regen(.01);
                                        vertical.BackMemberRuns.Add(new MullionRun(differenceResults[j]));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RemoveVerticalSectionInsideOfMergeCommands(MetaVertical vertical)
        {
            // The outermost verticals, and verticals with no runs, have nothing inside a merge to
            // remove.
            if(vertical.VerticalNumber == 0 || vertical.VerticalNumber == _metadata.Panels.Count || vertical.BackMemberRuns is null || !vertical.BackMemberRuns.Any())
            {
                return;
            }

            // A vertical lies inside a merge when FromPanel <= number < ToPanel. Merging panels 2
            // to 4 selects verticals 2 and 3, the two that sit between those panels.
            var mergeCommands = _elevation.Commands.OfType<MergeCommand>()
                                                   .Where(m => m.IsValid && vertical.VerticalNumber >= m.FromPanel && vertical.VerticalNumber < m.ToPanel)
                                                   .ToList();
            foreach (MergeCommand mergeCommand in mergeCommands)
            {
                MetaPanel? panel = _metadata.Panels.Where(p => p.Number >= mergeCommand.FromPanel && p.Number <= mergeCommand.ToPanel)
                                                   .FirstOrDefault(p => p.Number == mergeCommand.FromPanel);
                // A merge is skipped when its starting panel is missing or has no horizontal at
                // index ToHorizontal.
                if(panel is null || panel.Horizontals.Count() <= mergeCommand.ToHorizontal)
                {
                    continue;
                }
                // The removal rectangle spans the vertical's width, from X to X + Profile. It runs
                // from the FromHorizontal's Y up to the ToHorizontal's MaxY, or up to the rough
                // opening height when the ToHorizontal is a head transom.
                var fromHorizontalY = panel.Horizontals[mergeCommand.FromHorizontal].Y;
                var toHorizontal = panel.Horizontals[mergeCommand.ToHorizontal];
                var toHorizontalMaxY = panel.Horizontals[mergeCommand.ToHorizontal].MaxY;

                Point3D a = new Point3D(vertical.X, fromHorizontalY);
                Point3D b = new Point3D(vertical.X + vertical.Profile, fromHorizontalY);
                Point3D c, d;
                if (toHorizontal!.Assembly.Type == AssemblyType.HeadTransom)
                {
                    c = new Point3D(vertical.X + vertical.Profile, _metadata.RoughOpeningHeight);
                    d = new Point3D(vertical.X, _metadata.RoughOpeningHeight);
                }
                else
                {
                    c = new Point3D(vertical.X + vertical.Profile, toHorizontalMaxY);
                    d = new Point3D(vertical.X, toHorizontalMaxY);
                }
                // The last point repeats the first to close the rectangle's outline.
                var removalSectionRegion = new Region(new LinearPath(new List<Point3D>
                {
                    a,
                    b,
                    c,
                    d,
                    a
                }));

                for (int i = 0; i < vertical.BackMemberRuns.Count; i++)
                {
                    var run = vertical.BackMemberRuns[i];
                    if (Region.Intersection(run.Region, removalSectionRegion).Length != 0)
                    {
                        var differenceResults = Region.Difference(run.Region, removalSectionRegion);
                        bool reinserted = false;
                        // The run is removed first. Only piece 0 can be put back at the same
                        // index, and later pieces are appended.
                        vertical.BackMemberRuns.RemoveAt(i);
                        if (differenceResults.Any())
                        {
                            for (int k = 0; k < differenceResults.Length; k++) 
                            {
                                if (differenceResults[k].Vertices is null)
                                {
                                    // A piece with no vertices is regenerated so its area can be
                                    // computed.
                                    differenceResults[k].Regen(.01);
                                }
                                // Pieces with an area near zero are dropped as slivers.
                                if (!MathEx.AreApproximatelySame(differenceResults[k].GetArea(out var centroid), 0.0))
                                {
                                    if (k == 0)
                                    {
                                        vertical.BackMemberRuns.Insert(i, new MullionRun(differenceResults[k]));
                                        reinserted = true;
                                    }
                                    else
                                    {
                                        vertical.BackMemberRuns.Add(new MullionRun(differenceResults[k]));
                                    }
                                }
                            }
                        }
                        if (!reinserted)
                        {
                            // When nothing was put back at i, the next run has shifted into i.
                            // Stepping back keeps that run from being skipped.
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This reads the metadata's own framing system, and a null system means no pressure
        /// plates.
        /// </summary>
        internal void CreatePressurePlateFragments()
        {
            if (_metadata.FramingSystem?.HasPressurePlates != true)
            {
                return;
            }

            foreach (var vertical in _metadata.Verticals)
            {
                foreach (var run in vertical.BackMemberRuns)
                {
                    // Runs with no region, or with fewer than three vertices, cannot bound an area
                    // and are skipped.
                    if (run.Region is not null && run.Region.Vertices.Count() >= 3)
                    {
                        // The cast assumes the vertical's assembly is a framing-system component.
                        FramingSystemComponent assembly = (FramingSystemComponent)vertical.Assembly;

                        //Assume start and end are correct for now...
                        List<Point3D> topPoints = run.TopPoints.Select(p => (Point3D)p.Clone()).ToList();
                        // The points are cloned so the gap shift below leaves the run's own top
                        // and bottom points unchanged.
                        List<Point3D> bottomPoints = run.BottomPoints.Select(p => (Point3D)p.Clone()).ToList();

                        //If PressurePlateGapAtEnds is greater than zero, we have to make our top and bottom points top and bottom boundaries at each end 
                        //and create our region from them
                        if (assembly.PressurePlateGapAtEnds > 0)
                        {
                            // The plate is shortened at both ends: a run from 0 to 120 with a gap
                            // of 0.5 gives a plate from 0.5 to 119.5.
                            foreach (var point in topPoints)
                            {
                                point.Y -= assembly.PressurePlateGapAtEnds;
                            }
                            foreach (var point in bottomPoints)
                            {
                                point.Y += assembly.PressurePlateGapAtEnds; 
                            }
                        }

                        Region region = RegionExtensions.CreateRegionFromTopBottomPoints(new Region(), topPoints, bottomPoints);

                        // Each qualifying run adds one pressure-plate fragment. Nothing is cleared
                        // first, so calling this again adds more fragments.
                        vertical.PressurePlateFragments.Add(new MetaVerticalFragment(region));
                    }
                }
            }
        }
        internal void CreateFaceCoverFragments()
        {
            // A null framing system on the metadata means no face covers.
            if (_metadata.FramingSystem?.HasFaceCovers != true)
            {
                return;
            }

            foreach (var vertical in _metadata.Verticals)
            {
                foreach (var run in vertical.BackMemberRuns)
                {
                    if (run.Region is not null && run.Region.Vertices.Count() >= 3)
                    {
                        //NOTE: Face covers can only be applied to mullions and thus will be cast a FramingSystemComponent
                        double faceCoverGapAtEnds = ((FramingSystemComponent)vertical.Assembly)?.FaceCoverGapAtEnds ?? 0;

                        //Assume start and end are correct for now...
                        List<Point3D> topPoints = run.TopPoints.Select(p => (Point3D)p.Clone()).ToList();
                        // These are clones, so the run's own points stay where they are.
                        List<Point3D> bottomPoints = run.BottomPoints.Select(p => (Point3D)p.Clone()).ToList();

                        //If FaceCoverGapAtEnds is greater than zero, we have to make our top and bottom points top and bottom boundaries at each end 
                        //and create our region from them
                        if (faceCoverGapAtEnds > 0)
                        {
                            // Face covers are trimmed the same way: a run from 0 to 120 with a gap
                            // of 1 gives a cover from 1 to 119.
                            foreach (var point in topPoints)
                            {
                                point.Y = point.Y - faceCoverGapAtEnds;
                            }
                            foreach (var point in bottomPoints)
                            {
                                point.Y = point.Y + faceCoverGapAtEnds;
                            }
                        }

                        Region region = RegionExtensions.CreateRegionFromTopBottomPoints(new Region(), topPoints, bottomPoints);

                        // Each qualifying run adds one face-cover fragment. Like the pressure
                        // plates, these accumulate if the method is called again.
                        vertical.FaceCoverFragments.Add(new MetaVerticalFragment(region));
                    }
                }
            }
        }

        internal void SpliceFragments()
        {
            var spliceCommands = _elevation.Commands.OfType<SpliceCommand>();
            foreach (var spliceCommand in spliceCommands)
            {
                if (spliceCommand.Type == SpliceType.Vertical)
                {
                    // A selection containing -1 means every vertical. Otherwise the set matches
                    // verticals by their number.
                    var selection = new HashSet<int>(spliceCommand.Selection);
                    var selectedVerts = spliceCommand.Selection.Contains(-1) ? _metadata.Verticals : _metadata.Verticals.Where(v => selection.Contains(v.VerticalNumber));
                    foreach (var selectedVert in selectedVerts)
                    {
                        SpliceConfigurationModel spliceConfig = selectedVert.Assembly.SpliceConfigurationModel;

                        // Structural-glazing (IsSsg) assemblies only have their back members
                        // spliced. The pressure-plate and face-cover splices are skipped.
                        if (selectedVert.Assembly is FramingSystemComponent assembly && assembly.IsSsg)
                        {
                            selectedVert.BackMemberFragments.Splice(spliceCommand.SplicePosition, spliceConfig.BackMemberGap, selectedVert, _metadata);
                            continue;
                        }

                        selectedVert.BackMemberFragments.Splice(spliceCommand.SplicePosition, spliceConfig.BackMemberGap, selectedVert, _metadata);

                        if (_framingSystem?.HasPressurePlates ?? false)
                        {
                            // Pressure plates and face covers split at the splice position plus
                            // their own offset, using their own gap. A splice at 60 with a
                            // pressure-plate offset of 6 splits the plates at 66.
                            selectedVert.PressurePlateFragments.Splice(spliceCommand.SplicePosition + spliceConfig.PressurePlateOffset,
                                                                       spliceConfig.PressurePlateGap,
                                                                       selectedVert,
                                                                       _metadata);
                        }

                        // These checks read this generator's framing system, so a null system
                        // skips both splices.
                        if (_framingSystem?.HasFaceCovers ?? false)
                        {
                            selectedVert.FaceCoverFragments.Splice(spliceCommand.SplicePosition + spliceConfig.FaceCoverOffset,
                                                                    spliceConfig.FaceCoverGap,
                                                                    selectedVert,
                                                                    _metadata);
                        }
                    }
                }
            }
        }
    }
}
