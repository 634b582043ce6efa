/*
 * Reshapes the 2D regions of an elevation's horizontal back-member fragments and verticals so that
 * heads and sills run past the end jambs when the framing system says the jambs do not interrupt
 * them. It also moves vertical tops and bottoms by their receptor trim values where head or sill
 * receptor fragments cross them. An instance holds the elevation, framing system and metadata, and
 * rewrites the fragment and vertical regions reached through the metadata.
 * AdjustingJambYInterruptValues does the head ends and then the sill ends: each end fragment is
 * stretched by the summed profile of the outer verticals, its region is rebuilt from its point
 * lists, and the overlapping verticals are cut back.
 * AdjustVerticalRegionHeightByReceptorTrimValues runs the receptor trims separately and then
 * refreshes TopY. The static ExtendHorizontalLeft and ExtendHorizontalRight apply the same
 * stretch-and-cut to one vertical and one horizontal.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models.Assemblies;
using FendeVio.Models;
using devDept.Eyeshot.Entities;
using FendeVio.Core;

namespace FendeVio.Core.Metadata.Generators
{
    public class AdjustmentGenerator
    {

        /// <summary>
        /// Source of the verticals, panels and receptors, and of the framing system used by the
        /// static helpers; its fragment and vertical regions are rewritten in place by the
        /// adjustments.
        /// </summary>
        private ElevationMetadata _metadata;
        /// <summary>
        /// Read only for NumberOfPanels, which bounds the interior verticals in the receptor-trim
        /// pass.
        /// </summary>
        private Elevation _elevation;
        /// <summary>
        /// Supplies the interrupt and continuous head/sill flags that decide which ends and which
        /// verticals get adjusted; when it is null, AdjustingJambYInterruptValues does nothing.
        /// </summary>
        private FramingSystem _framingSystem;


        /// <summary>
        /// Keeps references only; no geometry is touched until one of the adjustment methods runs.
        /// </summary>
        public AdjustmentGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
        }

        internal void AdjustingJambYInterruptValues()
        {
            // Without a framing system there are no interrupt flags to consult, so neither end is
            // adjusted. Heads are handled before sills, and both passes write to vertical regions.
            if (_framingSystem == null) return;
            AdjustHeadsAndJambsWhenJambsDoNotInterruptHead();
            AdjustSillsAndJambsWhenJambsDoNotInterruptSill();
        }

        /// <summary>
        /// Works on the outermost panels that have width. Zero-width panels at either end are
        /// skipped, and the verticals beyond the panel that is found are the ones the head is
        /// stretched over.
        /// </summary>
        private void AdjustHeadsAndJambsWhenJambsDoNotInterruptHead()
        {
            // Adjust left first panel front member fragments for vertical uprights based on verticals left of panel
            // and possible revealed front members that interrupt jambs.
            var firstVertical = _metadata.Verticals.First();
            // Null when no panel has a positive width, which skips the left side entirely.
            var firstPanelWithWidth = _metadata.Panels.FirstOrDefault(p => p.Width > 0.0);

            // The head is extended past the jambs only when wall jambs do not interrupt the head.
            if (!_framingSystem.WallJambsInterruptHead && firstPanelWithWidth != null)
            {
                // A Head or JambHeadCover horizontal is preferred; a RevealedHead is used only if
                // the panel has neither.
                var firstHorizontalWithFragments = firstPanelWithWidth.Horizontals
                    .FirstOrDefault(h => h.Assembly.Type == AssemblyType.Head || h.Assembly.Type == AssemblyType.JambHeadCover);

                if (firstHorizontalWithFragments == null)
                {
                    firstHorizontalWithFragments = firstPanelWithWidth.Horizontals
                    .FirstOrDefault(h => h.Assembly.Type == AssemblyType.RevealedHead);

                }


                if (firstHorizontalWithFragments != null)
                {
                    // The leftmost back-member fragment is the one that meets the left jambs; an
                    // empty fragment list throws here.
                    var firstFragment = firstHorizontalWithFragments.BackMemberFragments[0];

                    // Get all vertical panels that are to the left (or less than) the first panel with a width greater than zero
                    IEnumerable<MetaVertical> verticals = _metadata.Verticals.Where(v => v.VerticalNumber < firstPanelWithWidth.Number);

                    // Example: if the first panel with width is number 2, verticals numbered 0 and
                    // 1 are selected and the fragment is stretched by the sum of their profiles.
                    AdjustLeftJambAndHeadOverMultipleVerticals(verticals, firstHorizontalWithFragments, firstFragment);
                }
            }

            // Now do the last panel with width greater than zero

            var lastVertical = _metadata.Verticals.Last();
            // Mirror of the left side: LastOrDefault picks the rightmost panel with a positive
            // width.
            var lastPanelWithWidth = _metadata.Panels.LastOrDefault(p => p.Width > 0.0);

            if (!_framingSystem.WallJambsInterruptHead && lastPanelWithWidth != null)
            {
                var lastHorizontalWithFragments = lastPanelWithWidth.Horizontals
                    .FirstOrDefault(h => h.Assembly.Type == AssemblyType.Head || h.Assembly.Type == AssemblyType.JambHeadCover);

                if (lastHorizontalWithFragments == null)
                {
                    lastHorizontalWithFragments = lastPanelWithWidth.Horizontals
                    .FirstOrDefault(h => h.Assembly.Type == AssemblyType.RevealedHead);

                }

                if (lastHorizontalWithFragments != null)
                {
                    // The rightmost back-member fragment is the one that meets the right jambs.
                    var lastFragment = lastHorizontalWithFragments.BackMemberFragments.Last();

                    // Get all verticals that are to the right (or greater than) the last panel with a width greater than zero
                    IEnumerable<MetaVertical> verticals = _metadata.Verticals.Where(v => v.VerticalNumber >= lastPanelWithWidth.Number);

                    // The filter here is >= where the left side uses <, so a last panel numbered 3
                    // selects verticals numbered 3 and above.
                    AdjustRightJambAndHeadOverMultipleVerticals(verticals, lastHorizontalWithFragments, lastFragment);
                }
            }


        }

        /// <summary>
        /// Stretches the head's leftmost fragment leftward over the given verticals, then trims
        /// those verticals against the stretched fragment. The whole step is skipped when the
        /// elevation's first vertical has no region, whatever the regions of the verticals passed
        /// in.
        /// </summary>
        private void AdjustLeftJambAndHeadOverMultipleVerticals(IEnumerable<MetaVertical> verticals, MetaHorizontal firstPanelWithWidthHead,
            MetaHorizontalFragment fragment)
        {
            var firstVertical = _metadata.Verticals.First();

            // Get the combined profile of the verticals
            var combinedVertProfile = verticals.Sum(v => v.Profile);


            if (firstVertical.Region != null)
            {
                // Create a vector from the first vertical's left region
                Vector3D vector = new Vector3D(fragment.LeftPoints[0], fragment.RightPoints[0]);
                // The direction from the fragment's first left point to its first right point
                // gives the fragment's angle, so a sloped head is extended along its own slope.
                // The helper turns the summed profile into a length along that angle. Example:
                // verticals with profiles 2.0 and 0.5 give a combined profile of 2.5.
                double sillToWallLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(combinedVertProfile, vector.Angle);

                // The negated length moves the left points back along the left-to-right direction,
                // outward over the jambs; the right points stay where they are.
                foreach (var point in fragment.LeftPoints)
                {
                    GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, -(sillToWallLength), point);
                }


                // The region has to be rebuilt from the updated point lists before
                // ShortenVerticals, which subtracts fragment.Region and not the points.
                fragment.Region = fragment.Region.CreateRegionFromLeftRightPoints(fragment.Region, fragment.LeftPoints, fragment.RightPoints);



                // The head can have a fragment before or after the jamb
                if (firstPanelWithWidthHead.FragmentsAreConcealed && firstPanelWithWidthHead.BackMemberRevealedFragments.Count > 0)
                {
                    // With concealed fragments, the first revealed fragment sits at the same end,
                    // so its left points get the same shift and its region is rebuilt from a fresh
                    // Region.
                    var firstRevealedFragment = firstPanelWithWidthHead.BackMemberRevealedFragments[0];

                    foreach (var point in firstRevealedFragment.LeftPoints)
                    {
                        GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, -(sillToWallLength), point);
                    }

                    firstRevealedFragment.Region = firstRevealedFragment.Region.CreateRegionFromLeftRightPoints(new Region(), firstRevealedFragment.LeftPoints, firstRevealedFragment.RightPoints);
                }



                // If I trim the front member fragment then I need to trim the vertical that intersects
                // This still occurs even when the front member fragment revealed
                ShortenVerticals(verticals, fragment, _metadata, AssemblyType.HeadReceptor);
            }
        }

        /// <summary>
        /// Mirror of the left version: the right points move forward along the fragment's direction
        /// by the positive length, and the last revealed fragment is used. It is gated on the
        /// elevation's last vertical having a region.
        /// </summary>
        private void AdjustRightJambAndHeadOverMultipleVerticals(IEnumerable<MetaVertical> verticals, MetaHorizontal lastPanelWithWidthHead,
            MetaHorizontalFragment fragment)
        {
            var lastVertical = _metadata.Verticals.Last();

            // Get the combined profile of the verticals
            var combinedVertProfile = verticals.Sum(v => v.Profile);


            if (lastVertical.Region != null)
            {
                // Create a vector from the first vertical's left region
                Vector3D vector = new Vector3D(fragment.LeftPoints[0], fragment.RightPoints[0]);
                double sillToWallLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(combinedVertProfile, vector.Angle);

                // The positive length pushes the right points past the right end of the head.
                foreach (var point in fragment.RightPoints)
                {
                    GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, (sillToWallLength), point);
                }


                fragment.Region = fragment.Region.CreateRegionFromLeftRightPoints(fragment.Region, fragment.LeftPoints, fragment.RightPoints);



                // The head can have a fragment before or after the jamb
                if (lastPanelWithWidthHead.FragmentsAreConcealed && lastPanelWithWidthHead.BackMemberRevealedFragments.Count > 0)
                {
                    var lastRevealedFragment = lastPanelWithWidthHead.BackMemberRevealedFragments[lastPanelWithWidthHead.BackMemberRevealedFragments.Count - 1];

                    foreach (var point in lastRevealedFragment.RightPoints)
                    {
                        GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, (sillToWallLength), point);
                    }

                    lastRevealedFragment.Region = lastRevealedFragment.Region.CreateRegionFromLeftRightPoints(new Region(), lastRevealedFragment.LeftPoints, lastRevealedFragment.RightPoints);
                }



                // If I trim the front member fragment then I need to trim the vertical that intersects
                // This still occurs even when the front member fragment revealed
                ShortenVerticals(verticals, fragment, _metadata, AssemblyType.HeadReceptor);
            }
        }


        /// <summary>
        /// This function takes a fragment and a set of verticals and trims the verticals to the trimmed fragment.
        /// </summary>
        /// <param name="verticals"></param>
        /// <param name="fragment"></param>
        public static void ShortenVerticals(IEnumerable<MetaVertical> verticals, MetaHorizontalFragment fragment, 
            ElevationMetadata metadata, AssemblyType? receptorType)
        {
            // Each vertical is processed on its own; verticals without a region are left
            // untouched.
            foreach (var firstVertical in verticals)
            {
                if (firstVertical.Region != null)
                {
                    // thickness of 0.01 is to deal with the timing when returning from the recursive Regen
                    fragment.Region.Regen(0.01);
                    Region[] difference = new Region[0];

                    // Work on a clone, so the vertical keeps its old region when no usable result
                    // comes out below.
                    Region region = (Region)firstVertical.Region.Clone();

                    // The receptor step runs when a receptor type is given or when the framing
                    // system has any continuous head or sill. A HeadReceptor type looks up head
                    // receptors; any other value, null included, looks up sill receptors.
                    if (receptorType.HasValue || metadata.FramingSystem.HasContinuousHead || metadata.FramingSystem.HasContinuousSill)
                    {
                        Region headIntersecting;
                        if (receptorType == AssemblyType.HeadReceptor)
                        {
                            headIntersecting = HeadReceptorIntersectingRegion(region, metadata);
                        }
                        else
                        {
                            headIntersecting = SillReceptorIntersectingRegion(region, metadata);
                        }

                        if (headIntersecting != null)
                        {
                            // Only the first piece of the difference is kept; if the subtraction
                            // yields no pieces, the clone is left as it was.
                            difference = Region.Difference(region, headIntersecting);

                            if (difference.Any())
                            {
                                region = difference[0];
                            }
                        }
                    }

                    // The vertical is cut only where it actually overlaps the fragment; otherwise
                    // the receptor-trimmed clone is still written back.
                    var intersection = Region.Intersection(region, fragment.Region);

                    // Check if the vertical region intersects with the front member fragment
                    if (intersection.Any())
                    {
                        difference = Region.Difference(region, fragment.Region);

                        if (difference.Any())
                        {
                            // A fragment crossing the middle of a vertical splits it, and the
                            // tallest piece by Y extent is kept. Example: a vertical from y=0 to
                            // y=100 cut by a fragment spanning y=40 to y=50 leaves pieces 40 and
                            // 50 tall, and the upper, 50-tall piece is kept.
                            if (difference.Length > 1)
                            {
                                // Starting at zero means a piece with no height is never chosen;
                                // if every piece is flat, region becomes null and the vertical
                                // keeps its old region.
                                double longestY = 0;
                                Region bestRegion = null;

                                foreach (var diffRegion in difference)
                                {
                                    var height = diffRegion.GetMaxY() - diffRegion.GetMinY();
                                    if (height > longestY)
                                    {
                                        longestY = height;
                                        bestRegion = diffRegion;
                                    }
                                }

                                region = bestRegion;
                            }
                            else
                            {
                                region = difference[0];
                            }
                            
                        }
                    }

                    // If difference found set the vertical region to difference
                    if (region != null)
                    {
                        // thickness of 0.01 is to deal with the timing when returning from the recursive Regen
                        region.Regen(0.01);
                    }

                    // Only a non-null result replaces the vertical's region.
                    if (region != null)
                    {
                        firstVertical.Region = region;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the region of the first head receptor fragment, across all runs, that overlaps
        /// the vertical, or null when there is no head receptor or nothing overlaps. Only that one
        /// receptor fragment is subtracted from each vertical.
        /// </summary>
        private static Region HeadReceptorIntersectingRegion(Region verticalRegion, ElevationMetadata metadata)
        {
            if (metadata.HeadReceptor == null) return null;

            var headReceptorFragments = metadata.HeadReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments);

            foreach (var fragment in headReceptorFragments)
            {
                if (Region.Intersection(verticalRegion, fragment.Region).Any())
                {
                    return fragment.Region;
                }
            }

            return null;
        }

        /// <summary>
        /// The same search over sill receptor fragments; it returns null when no sill receptor is
        /// set.
        /// </summary>
        private static Region SillReceptorIntersectingRegion(Region verticalRegion, ElevationMetadata metadata)
        {
            if (metadata.SillReceptor == null) return null;

            var sillReceptorFragments = metadata.SillReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments);

            foreach (var fragment in sillReceptorFragments)
            {
                if (Region.Intersection(verticalRegion, fragment.Region).Any())
                {
                    return fragment.Region;
                }
            }

            return null;
        }


        /// <summary>
        /// Sill counterpart of the head pass. An end is skipped when wall jambs interrupt the sill
        /// or when the end vertical is a door jamb. Only Sill horizontals are considered, with no
        /// fallback type.
        /// </summary>
        private void AdjustSillsAndJambsWhenJambsDoNotInterruptSill()
        {
            var firstVertical = _metadata.Verticals.First();
            var firstPanelWithWidth = _metadata.Panels.FirstOrDefault(p => p.Width > 0.0);

            if (!_framingSystem.WallJambsInterruptSill && !firstVertical.IsDoorJamb && firstPanelWithWidth != null)
            {
                var firstHorizontalWithFragments = firstPanelWithWidth.Horizontals
                    .FirstOrDefault(h => h.Assembly.Type == AssemblyType.Sill);

                if (firstHorizontalWithFragments != null)
                {
                    // BackMemberFragments[0] throws if the sill has no fragments.
                    var firstFragment = firstHorizontalWithFragments.BackMemberFragments[0];

                    // Get all vertical panels that are to the left (or less than) the first panel with a width greater than zero
                    IEnumerable<MetaVertical> verticals = _metadata.Verticals.Where(v => v.VerticalNumber < firstPanelWithWidth.Number);

                    // Passing true selects the left points and a negative shift.
                    AdjustSillJambOverMultipleVerticals(verticals, firstHorizontalWithFragments, firstFragment, true);
                }
            }
            var lastVertical = _metadata.Verticals.Last();
            var lastPanelWithWidth = _metadata.Panels.LastOrDefault(p => p.Width > 0.0);

            if (!_framingSystem.WallJambsInterruptSill && !lastVertical.IsDoorJamb && lastPanelWithWidth != null)
            {
                var lastHorizontalWithFragments = lastPanelWithWidth.Horizontals
                    .FirstOrDefault(h => h.Assembly.Type == AssemblyType.Sill);

                if (lastHorizontalWithFragments != null)
                {
                    var lastFragment = lastHorizontalWithFragments.BackMemberFragments[lastHorizontalWithFragments.BackMemberFragments.Count - 1];

                    // Get all verticals that are to the right (or greater than) the last panel with a width greater than zero
                    IEnumerable<MetaVertical> verticals = _metadata.Verticals.Where(v => v.VerticalNumber >= lastPanelWithWidth.Number);

                    // Passing false keeps the right points and a positive shift.
                    AdjustSillJambOverMultipleVerticals(verticals, lastHorizontalWithFragments, lastFragment, false);
                }
            }
        }

        /// <summary>
        /// Serves both sill ends: isLeft picks which point list moves and the sign of the shift, so
        /// one body handles both directions.
        /// </summary>
        private void AdjustSillJambOverMultipleVerticals(IEnumerable<MetaVertical> verticals, MetaHorizontal horizontal, MetaHorizontalFragment fragment, bool isLeft)
        {
            // Get the combined profile of the verticals
            var combinedVertProfile = verticals.Sum(v => v.Profile);

            // Create a vector from the first vertical's left region
            Vector3D vector = new Vector3D(fragment.LeftPoints[0], fragment.RightPoints[0]);
            double sillToWallLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(combinedVertProfile, vector.Angle);

            var pointsModify = fragment.RightPoints;

            // On the left the length is negated and the left points move; on the right the
            // positive length moves the right points.
            if (isLeft)
            {
                sillToWallLength *= -1;
                pointsModify = fragment.LeftPoints;
            }

            foreach (var point in pointsModify)
            {
                GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, sillToWallLength, point);
            }

            fragment.Region = fragment.Region.CreateRegionFromLeftRightPoints(fragment.Region, fragment.LeftPoints, fragment.RightPoints);



            // The horizontal has a fragment before and after the jamb
            if (horizontal.FragmentsAreConcealed && horizontal.BackMemberRevealedFragments.Count > 0)
            {
                // The revealed fragment is chosen the same way, last on the right and first on the
                // left, and its outward edge points move.
                var revealedFragment = horizontal.BackMemberRevealedFragments.Last();
                var revealedFragmentPoints = revealedFragment.RightPoints;

                if (isLeft)
                {
                    revealedFragment = horizontal.BackMemberRevealedFragments.First();
                    revealedFragmentPoints = revealedFragment.LeftPoints;
                }

                foreach (var point in revealedFragmentPoints)
                {
                    GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, sillToWallLength, point);
                }

                revealedFragment.Region = revealedFragment.Region.CreateRegionFromLeftRightPoints(new Region(), revealedFragment.LeftPoints, revealedFragment.RightPoints);
            }

            // The verticals are trimmed here directly rather than through ShortenVerticals: only
            // the first piece of each difference is kept, without the tallest-piece rule.
            foreach (var vertical in verticals)
            {
                if (vertical.Region != null)
                {
                    // With a continuous sill, a vertical is cut against the fragment only if it
                    // first overlaps a sill receptor fragment; otherwise it keeps its region. This
                    // path throws when the metadata has no sill receptor.
                    if (_framingSystem.HasContinuousSill)
                    {
                        var headIntersecting = this.SillReceptorIntersectingRegion(vertical.Region);

                        if (headIntersecting != null)
                        {
                            var difference = Region.Difference(vertical.Region, headIntersecting);

                            if (difference.Any())
                            {
                                vertical.Region = difference[0];
                            }
                            // The fragment overlap is tested against the region already trimmed by
                            // the receptor.
                            var intersection = Region.Intersection(vertical.Region, fragment.Region);
                            // Check if the vertical region intersects with the front member fragment
                            if (intersection.Any())
                            {
                                difference = Region.Difference(vertical.Region, fragment.Region);
                                if (difference.Any())
                                {
                                    vertical.Region = difference[0];
                                }
                            }
                        }
                    }
                    else if (Region.Intersection(vertical.Region, fragment.Region).Any())
                    {
                        // Without a continuous sill, the fragment is subtracted from any
                        // overlapping vertical and the first piece is kept.
                        Region[] difference = Region.Difference(vertical.Region, fragment.Region);

                        if (difference.Any())
                        {
                            vertical.Region = difference[0];
                        }
                    }
                }
            }

            // Update Region for the assocaited framing rundown
            HorizontalGenerator.UpdateBackMemberRun(horizontal, _metadata);
        }

        /// <summary>
        /// Instance version of the sill receptor search; unlike the static one, it requires a sill
        /// receptor and throws when none is set.
        /// </summary>
        private Region SillReceptorIntersectingRegion(Region verticalRegion)
        {
            if (this._metadata.SillReceptor == null)
            {
                throw new InvalidOperationException("SillReceptor must be set before calling this function.");
            }

            var sillReceptorFragments = _metadata.SillReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments);

            foreach (var fragment in sillReceptorFragments)
            {
                if (Region.Intersection(verticalRegion, fragment.Region).Any())
                {
                    return fragment.Region;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Moves vertical tops and bottoms by their receptor trim values wherever head or sill
        /// receptors cross them, then refreshes TopY. Punch openings are left alone.
        /// </summary>
        internal void AdjustVerticalRegionHeightByReceptorTrimValues()
        {
            if (!_metadata.IsPunchOpening)
            {
                if (_framingSystem.HasContinuousHead)
                {
                    // When wall jambs interrupt the continuous head, only interior verticals are
                    // trimmed. Example: with NumberOfPanels 3, verticals 1 and 2 qualify, and 0
                    // and 3 are skipped.
                    if (_framingSystem.WallJambsInterruptContinuousHead)
                    {
                        // main and last verticals will not have continuous head. Ignore them.
                        TrimTopsOfVerticals(_metadata.Verticals.Where(v => v.VerticalNumber > 0 && v.VerticalNumber < _elevation.NumberOfPanels));
                    }
                    else
                    {
                        TrimTopsOfVerticals(_metadata.Verticals);
                    }
                }

                if (_framingSystem.HasContinuousSill)
                {
                    // If both wall and door jambs interrupt, interior non-door verticals are
                    // trimmed. If walls interrupt but doors do not, interior door jambs are
                    // included. If walls interrupt neither the continuous nor the plain sill,
                    // interior verticals are used. In the remaining case, where walls interrupt
                    // the plain sill but not the continuous one, all verticals are trimmed.
                    if (_framingSystem.WallJambsInterruptContinuousSill && _framingSystem.DoorJambsInterruptContinuousSill)
                    {
                        // main and last verticals will not have continuous sill. Ignore them.
                        TrimBottomOfVerticals(_metadata.Verticals.Where(v => v.VerticalNumber > 0 && v.VerticalNumber < _elevation.NumberOfPanels && !v.IsDoorJamb));
                    }
                    else if (_framingSystem.WallJambsInterruptContinuousSill && !_framingSystem.DoorJambsInterruptContinuousSill)
                    {
                        // main and last verticals wiill not have continuous sill. Ignore them.
                        TrimBottomOfVerticals(_metadata.Verticals.Where(v => v.VerticalNumber > 0 && v.VerticalNumber < _elevation.NumberOfPanels));
                    }
                    else if (!_framingSystem.WallJambsInterruptContinuousSill && !_framingSystem.WallJambsInterruptSill)
                    {
                        // main and last verticals wiill not have continuous sill. Ignore them.
                        TrimBottomOfVerticals(_metadata.Verticals.Where(v => v.VerticalNumber > 0 && v.VerticalNumber < _elevation.NumberOfPanels));
                    }
                    else
                    {
                        TrimBottomOfVerticals(_metadata.Verticals);
                    }
                }

                // TopY is re-read for each vertical with a region, trimmed or not, so that it
                // matches the region's highest Y.
                foreach (var vertical in _metadata.Verticals)
                {
                    if (vertical.Region != null)
                    {
                        // A failure while measuring leaves that vertical's earlier TopY in place.
                        try
                        {
                            vertical.TopY = vertical.Region.GetMaxY();
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }
        }

        /// <summary>
        /// This is only for verticals that run down to a rail. The top is trimmed.
        ///  Do NOT use for verticals that run up to head. The bottom is ignored.
        ///  Re-runs the profile from the head trim line up the the bottom of the vertical.
        /// </summary>
        /// <param name="verticalsToTrim"></param>
        private void TrimTopsOfVerticals(IEnumerable<MetaVertical> verticalsToTrim)
        {
            // Verticals with a zero or negative top trim are skipped before any geometry work.
            foreach (var vertical in verticalsToTrim)
            {
                var trim = vertical.TopReceptorTrim;

                if (trim <= 0)
                {
                    continue;
                }

                // The receptor query is rebuilt for each vertical; with no head receptor, the rest
                // of the work for that vertical is skipped.
                var headReceptorFragments = _metadata.HeadReceptor?.ReceptorRuns.SelectMany(r => r.ReceptorFragments).Select(f => f.Region);

                if (headReceptorFragments == null) continue; // there is no head receptor to comb through


                // Only verticals that overlap some head receptor fragment are reshaped.
                if (VerticalIntersectsWithReceptorFragment(headReceptorFragments, vertical))
                {
                    // Now re profile the vertical based on the points
                    var topBottomPoints = vertical.Region.GetTopBottomPoints();

                    // Only the top edge moves; the original bottom points are reused when the
                    // region is rebuilt.
                    var topPoints = topBottomPoints.Item1;
                    var newPoints = new List<Point3D>();

                    for (int i = 0; i < topPoints.Count; i++)
                    {
                        var point = topPoints[i];
                        // Each point is cloned, so the moved copy goes into a new list and the
                        // original top points are not altered.
                        var newPoint = (Point3D)topPoints[i].Clone();

                        var nextPoint = i + 1 < topPoints.Count() ? topPoints[i + 1] : null;
                        var previousPoint = i > 0 ? topPoints[i - 1] : null;

                        Vector3D vect;

                        // The edge direction comes from the segment to the next point, or, for the
                        // last point, from the segment from the previous point.
                        if (nextPoint != null)
                        {
                            vect = new Vector3D(point, nextPoint);
                        }
                        else
                        {
                            vect = new Vector3D(topPoints[i - 1], point);
                        }

                        // Interior points use both adjacent segments so the trim can follow a
                        // corner. End points are shifted along -π/2 by a length the helper derives
                        // from the trim and the edge angle. Example: on a two-point top edge both
                        // points take the else branch with the same segment angle, so the edge
                        // moves evenly.
                        if (previousPoint != null && nextPoint != null)
                        {
                            Vector3D vect2 = new Vector3D(previousPoint, point);
                            GeneratorHelpers.TransformPointDownFromTwoVectors(trim, vect, vect2, newPoint);
                        }
                        else
                        {
                            double topToSillLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(trim, vect.Angle);
                            GeneratorHelpers.TransformPointOnAngleAxis(-Math.PI / 2, topToSillLength, newPoint);
                        }

                        newPoints.Add(newPoint);
                    }

                    // The vertical gets a region built from the new top points and the original
                    // bottom points.
                    vertical.Region = vertical.Region.CreateRegionFromTopBottomPoints(new Region(), newPoints, topBottomPoints.Item2);


                }
            }
        }

        /// <summary>
        /// Use this for verticals that fall to the rail below rather than up to the head.
        /// Trims the bottom of the vertical.
        /// The top of the vertical is not trimmed.
        /// </summary>
        /// <param name="verticalsToTrim"></param>
        private void TrimBottomOfVerticals(IEnumerable<MetaVertical> verticalsToTrim)
        {
            // The sill receptor fragments
            var sillReceptorFragments = _metadata.SillReceptor?.ReceptorRuns.SelectMany(r => r.ReceptorFragments).Select(f => f.Region);

            // The sill receptor query is built once and re-enumerated for each vertical; it is
            // null when there is no sill receptor, and then every vertical is skipped.
            foreach (var vertical in verticalsToTrim)
            {
                // Exclude the first and last door verticals from this process
                if (vertical.IsDoorJamb && (vertical.VerticalNumber == 0 || vertical.VerticalNumber == _metadata.Panels.Count()))
                {
                    // Door jambs at either end, numbered 0 or equal to the panel count, are
                    // excluded.
                    continue;
                }

                if (sillReceptorFragments != null && VerticalIntersectsWithReceptorFragment(sillReceptorFragments, vertical))
                {
                    // Unlike the top pass, the trim is read only after the receptor overlap test.
                    var trim = vertical.BottomReceptorTrim;

                    if (trim <= 0)
                    {
                        continue;
                    }

                    // Now re profile the vertical based on the points
                    var topBottomPoints = vertical.Region.GetTopBottomPoints();

                    var bottomPoints = topBottomPoints.Item2;

                    // The bottom edge's angle comes from its first two points and is applied to
                    // every bottom point, so all of them move by the same length.
                    Vector3D vector = new Vector3D(bottomPoints[0], bottomPoints[1]);
                    var wallToSillLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(trim, vector.Angle);

                    // The length is negated along the -π/2 axis, the opposite sense to the
                    // end-point shift in the top pass.
                    foreach (var point in bottomPoints)
                    {
                        GeneratorHelpers.TransformPointOnAngleAxis(-Math.PI / 2, -(wallToSillLength), point);
                    }

                    // Rebuilt from the original top points and the moved bottom points, then
                    // regenerated at 0.01 like the other rebuilt regions.
                    vertical.Region = vertical.Region.CreateRegionFromTopBottomPoints(new Region(), topBottomPoints.Item1, bottomPoints);

                    vertical.Region.Regen(.01);
                }
            }
        }

        /// <summary>
        /// Returns true at the first receptor region that overlaps the vertical, and false for an
        /// empty sequence.
        /// </summary>
        private static bool VerticalIntersectsWithReceptorFragment(IEnumerable<Region> receptorFragments, MetaVertical vertical)
        {
            foreach (var fragment in receptorFragments)
            {
                if (Region.Intersection(vertical.Region, fragment).Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stretches one horizontal's leftmost back-member fragment over a single vertical by that
        /// vertical's profile, then cuts the vertical with ShortenVerticals. A null horizontal is
        /// ignored.
        /// </summary>
        public static void ExtendHorizontalLeft(MetaVertical vertical, MetaHorizontal horizontal, ElevationMetadata _metadata)
        {
            if (horizontal == null) return;

            var firstFragment = horizontal.BackMemberFragments[0];

            // Create a vector from the first vertical's left region
            Vector3D vector = new Vector3D(firstFragment.LeftPoints[0], firstFragment.RightPoints[0]);
            double sillToWallLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(vertical.Profile, vector.Angle);

            foreach (var point in firstFragment.LeftPoints)
            {
                GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, -(sillToWallLength), point);
            }


            firstFragment.Region = firstFragment.Region.CreateRegionFromLeftRightPoints(firstFragment.Region, firstFragment.LeftPoints, firstFragment.RightPoints);

            // The horizontal has a fragment before or after the jamb
            if (horizontal.FragmentsAreConcealed && horizontal.BackMemberRevealedFragments.Count > 0)
            {
                var firstRevealedFragment = horizontal.BackMemberRevealedFragments[0];

                foreach (var point in firstRevealedFragment.LeftPoints)
                {
                    GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, -(sillToWallLength), point);
                }

                firstRevealedFragment.Region = firstRevealedFragment.Region.CreateRegionFromLeftRightPoints(new Region(), firstRevealedFragment.LeftPoints, firstRevealedFragment.RightPoints);
            }


            // This check runs after the fragments have already been moved and rebuilt, so a throw
            // here leaves those changes in place.
            var metadataFramingSystem = _metadata.FramingSystem ?? throw new InvalidOperationException("ElevationMetadata.FramingSystem cannot be null");

            // To limit calculation, a receptor type is only needed if the horrizontal is a head or sill.
            AssemblyType? receptorType = null;

            // Head with a continuous head selects the head receptor lookup. Sill with a continuous
            // sill passes JambSillCover, which ShortenVerticals treats as a sill lookup because it
            // is not HeadReceptor. Other horizontals pass null, yet ShortenVerticals still
            // subtracts a sill receptor when the system has a continuous head or sill.
            if (horizontal.Assembly.Type == AssemblyType.Head && metadataFramingSystem.HasContinuousHead)
            {
                receptorType = AssemblyType.HeadReceptor;
            }
            else if(horizontal.Assembly.Type == AssemblyType.Sill && metadataFramingSystem.HasContinuousSill)
            {
                receptorType = AssemblyType.JambSillCover;
            }

            // BackMemberFragments.First() is the fragment that was just extended.
            ShortenVerticals(new List<MetaVertical> { vertical }, horizontal.BackMemberFragments.First(), _metadata, receptorType);
        }

        /// <summary>
        /// Right-hand mirror: the last fragment's right points move forward by the vertical's
        /// profile length, and the last revealed fragment moves likewise.
        /// </summary>
        public static void ExtendHorizontalRight(MetaVertical vertical, MetaHorizontal horizontal, ElevationMetadata _metadata)
        {
            if (horizontal == null) return;

            var lastFragment = horizontal.BackMemberFragments[horizontal.BackMemberFragments.Count - 1];

            // Create a vector from the first vertical's left region
            Vector3D vector = new Vector3D(lastFragment.LeftPoints[0], lastFragment.RightPoints[0]);
            double sillToWallLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(vertical.Profile, vector.Angle);

            foreach (var point in lastFragment.RightPoints)
            {
                GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, (sillToWallLength), point);
            }


            lastFragment.Region = lastFragment.Region.CreateRegionFromLeftRightPoints(lastFragment.Region, lastFragment.LeftPoints, lastFragment.RightPoints);

            // The horizontal has a fragment before or after the jamb
            if (horizontal.FragmentsAreConcealed && horizontal.BackMemberRevealedFragments.Count > 0)
            {
                var lastRevealedFragment = horizontal.BackMemberRevealedFragments[horizontal.BackMemberRevealedFragments.Count - 1];

                foreach (var point in lastRevealedFragment.RightPoints)
                {
                    GeneratorHelpers.TransformPointOnAngleAxis(vector.Angle, (sillToWallLength), point);
                }

                lastRevealedFragment.Region = lastRevealedFragment.Region.CreateRegionFromLeftRightPoints(new Region(), lastRevealedFragment.LeftPoints, lastRevealedFragment.RightPoints);
            }


            // As on the left, the fragments are already changed by the time this check can throw.
            var metadataFramingSystem = _metadata.FramingSystem ?? throw new InvalidOperationException("ElevationMetadata.FramingSystem cannot be null");

            // To limit calculation, a receptor type is only needed if the horrizontal is a head or sill.
            AssemblyType? receptorType = null;

            if (horizontal.Assembly.Type == AssemblyType.Head && metadataFramingSystem.HasContinuousHead)
            {
                receptorType = AssemblyType.HeadReceptor;
            }
            else if (horizontal.Assembly.Type == AssemblyType.Sill && metadataFramingSystem.HasContinuousSill)
            {
                receptorType = AssemblyType.JambSillCover;
            }

            // Last() is the fragment that was just extended.
            ShortenVerticals(new List<MetaVertical> { vertical }, horizontal.BackMemberFragments.Last(), _metadata, receptorType);
        }
    }
}
