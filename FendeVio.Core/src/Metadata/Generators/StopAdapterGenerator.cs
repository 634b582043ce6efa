/*
 * Assigns glass stop assemblies to the lites of an elevation's metadata, then cuts a stop polygon
 * for each stopped side out of each lite's daylight opening. AddStopsToMetaLites runs four passes
 * in a fixed order, and each later pass overwrites what the earlier ones set: framing system
 * defaults, door frame transom stops, side lite stops under door headers, then stop adapter
 * commands. CreateStopFragments reads the stops those passes leave, so it needs them to have run
 * first. It stores each polygon as a fragment on the lite's stops, shrinks DaylightOpeningRegion,
 * and records the opening's x and width. A missing region or a zero stop profile is reported as an
 * elevation error in the metadata.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using devDept.Eyeshot.Entities;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using System;
using FendeVio.Core.Util;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Works on the lites held by the metadata passed in and changes them in place; it keeps no
    /// results of its own.
    /// </summary>
    public class StopAdapterGenerator
    {
        /// <summary>
        /// Supplies the stop adapter commands and the punch opening flag.
        /// </summary>
        private Elevation _elevation;
        /// <summary>
        /// May be null; the default and command passes then leave stops as they were.
        /// </summary>
        private FramingSystem _framingSystem;
        /// <summary>
        /// Holds the lites, entrances and verticals that are read and modified.
        /// </summary>
        private ElevationMetadata _metadata;
        private SharedGenerator _sharedGenerator;
        public StopAdapterGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _framingSystem = framingSystem;
            _metadata = metadata;
            _sharedGenerator = new SharedGenerator();
        }

        /// <summary>
        /// Order matters because later passes overwrite the same stop fields. For example, a stop
        /// adapter command replaces a transom stop set by TransomOverrides on the same side.
        /// </summary>
        internal void AddStopsToMetaLites()
        {
            // Deferred query, so each pass re-filters the current lite list. Only the first two
            // passes use it; the last two walk every lite, door leaf lites included.
            var nonDoorLeafLites = _metadata.Lites.Where(l => !l.IsDoorLeafLite);
            SetFramingSystemStops(nonDoorLeafLites);
            TransomOverrides(nonDoorLeafLites);
            SideLiteOverrides();
            StopAdapterOverrides();
        }

        /// <summary>
        /// Stop adapter commands replace the stops of the lites they name with their option's
        /// assemblies: an elevation-wide command first, then a row's, then a single lite's, so the
        /// narrowest wins. A side whose assembly id the framing system lacks keeps its stop.
        /// </summary>
        private void StopAdapterOverrides()
        {
            // OrderBy is stable, so commands of the same scope keep their elevation order and a
            // later one overwrites an earlier one.
            var commands = _elevation.Commands.OfType<StopAdapterCommand>().Where(c => c.Option != null)
                .OrderBy(c => c.IsAddToElevation ? 0 : c.IsAddToRow ? 1 : 2).ToList();

            foreach (var command in commands)
            {
                // Grouped as elevation OR (same row AND (row command OR (first panel equals
                // ColumnIndex AND (not a door leaf lite OR same DoorLeafLiteIndex)))). An
                // elevation command matches every lite, and a row command matches every lite in
                // that row.
                var lites = _metadata.Lites.Where(l => command.IsAddToElevation ||
                    l.RowIndex == command.RowIndex && (command.IsAddToRow ||
                        l.PanelNumbers.FirstOrDefault() == command.ColumnIndex && (!l.IsDoorLeafLite || l.DoorLeafLiteIndex == command.DoorLeafLiteIndex)));

                foreach (var lite in lites)
                {
                    // The option and its continuous type are set even when none of its four
                    // assembly ids resolve.
                    var option = command.Option;
                    var stops = lite.Stops;
                    stops.StopAdapterOption = option;
                    stops.ContinuousType = option.ContinuousType;
                    // A null result from the lookup keeps the side's current stop, so an option
                    // may replace only some sides.
                    stops.LeftStop = FindStopAdapterAssembly(option.LeftAssemblyId) ?? stops.LeftStop;
                    stops.RightStop = FindStopAdapterAssembly(option.RightAssemblyId) ?? stops.RightStop;
                    stops.TopStop = FindStopAdapterAssembly(option.TopAssemblyId) ?? stops.TopStop;
                    stops.BottomStop = FindStopAdapterAssembly(option.BottomAssemblyId) ?? stops.BottomStop;
                }
            }
        }

        /// <summary>
        /// Searches only the framing system's assemblies that carry a profile, and returns the
        /// first whose Id matches exactly.
        /// </summary>
        private AssemblyBaseWithProfile FindStopAdapterAssembly(string assemblyId)
        {
            // Null here makes the caller keep the existing stop rather than clear it.
            if (assemblyId == null || _framingSystem == null)
                return null;

            return _framingSystem.Assemblies.OfType<AssemblyBaseWithProfile>().FirstOrDefault(a => a.Id == assemblyId);
        }

        private void SideLiteOverrides()
        {
            // The top stop is replaced only when the lite sits under a DoorHeader horizontal and
            // the door frame is neither Matted nor None. It is also skipped when SideLiteStopId
            // matches no TransomStop component.
            var sideLiteLites = _metadata.Lites.Where(l => l.TopHorizontal != null && l.TopHorizontal.Assembly.Type == AssemblyType.DoorHeader).ToList();
            // Unlike the first two passes, this list can include door leaf lites whose top
            // horizontal is a DoorHeader.
            foreach (var metaLite in sideLiteLites)
            {
                var mentrance = metaLite.TopHorizontal?.Entrance;
                if (mentrance == null)
                    continue;

                var df = mentrance.DoorFrame;

                if (df.FrameType == DoorFrameType.Matted || df.FrameType == DoorFrameType.None)
                    continue;

                // The id is matched only among TransomStop components of the door frame, not among
                // the framing system's assemblies.
                var sideLiteAssemblyStop = df.Assemblies
                    .Where(a => a.Type == AssemblyType.TransomStop)
                    .OfType<DoorFrameComponent>()
                    .FirstOrDefault(a => a.Id == df.SideLiteStopId);

                if(sideLiteAssemblyStop != null)
                    metaLite.Stops.TopStop = sideLiteAssemblyStop;
            }
        }

        /// <summary>
        /// Only the continuous type is set when the elevation is a punch opening or the system does
        /// not put stops on every lite. In that case the four stops are left untouched by this
        /// pass.
        /// </summary>
        private void SetFramingSystemStops(IEnumerable<MetaLite> lites)
        {
            if (_framingSystem== null)
                return;

            foreach (var l in lites)
            {
                // Every lite gets the system's continuous type first; door frames and commands may
                // override it later.
                l.Stops.ContinuousType = _framingSystem.ContinuousType;
            }

            if (!_elevation.IsPunchOpening && _framingSystem.StopsOnAllLites)
            {
                // Falls back to a profile-zero stop when the system has no order-0 GlassStop.
                // Cutting later reports E020 for it and makes no fragment.
                var stopAssembly = GetStopAssembly(_framingSystem);
                foreach (var lite in lites)
                {
                    var stops = lite.Stops;

                    // Each side takes the GlassStopAssemblyId of the member next to it and looks
                    // it up among all framing system assemblies, whatever their type. A missing
                    // member, a null id or an unmatched id gives the default stop.
                    var bottomStopId = lite.BottomHorizontal?.Assembly.GlassStopAssemblyId;
                    stops.BottomStop = bottomStopId == null ? stopAssembly : _framingSystem.Assemblies.FirstOrDefault(a => a.Id == bottomStopId) ?? stopAssembly;
                    var topStopId = lite.TopHorizontal?.Assembly.GlassStopAssemblyId;
                    stops.TopStop = topStopId == null ? stopAssembly : _framingSystem.Assemblies.FirstOrDefault(a => a.Id == topStopId) ?? stopAssembly;
                    var leftStopId = lite.LeftVertical?.Assembly.GlassStopAssemblyId;
                    stops.LeftStop = leftStopId == null ? stopAssembly : _framingSystem.Assemblies.FirstOrDefault(a => a.Id == leftStopId) ?? stopAssembly;
                    var rightStopId = lite.RightVertical?.Assembly.GlassStopAssemblyId;
                    stops.RightStop = rightStopId == null ? stopAssembly : _framingSystem.Assemblies.FirstOrDefault(a => a.Id == rightStopId) ?? stopAssembly;
                }
            }
        }

        /// <summary>
        /// Runs once per entrance. A lite next to two entrances keeps the values from the later one
        /// in the list.
        /// </summary>
        private void TransomOverrides(IEnumerable<MetaLite> lites)
        {
            foreach (var entrance in _metadata.Entrances)
            {
                var df = entrance.DoorFrame;
                // Matted frames and frames of type None contribute no transom stops.
                if (df.FrameType == DoorFrameType.Matted || df.FrameType == DoorFrameType.None)
                    continue;

                var startPanel = entrance.Command.StartPanel;
                var endPanel = entrance.Command.EndPanel;
                // Deferred query; each FirstOrDefault below re-runs the filter over the frame's
                // assemblies.
                var doorFrameComponentAssemblies = df.Assemblies.Where(a => a.Type == AssemblyType.TransomStop).OfType<DoorFrameComponent>();
                // Each of these is null when its id matches no TransomStop component. The null is
                // still assigned below, so it removes any stop set earlier on that side.
                var doorLHStop = doorFrameComponentAssemblies.FirstOrDefault(a => a.Id == df.TransomStopIdLeft);
                var doorTopStop = doorFrameComponentAssemblies.FirstOrDefault(a => a.Id == df.TransomStopIdTop);
                var doorRHStop = doorFrameComponentAssemblies.FirstOrDefault(a => a.Id == df.TransomStopIdRight);
                var doorBottomStop = doorFrameComponentAssemblies.FirstOrDefault(a => a.Id == df.TransomStopIdBottom);

                foreach (var metaLite in lites)
                {
                    // Lites above the door header within the entrance's panel range get the
                    // frame's bottom transom stop.
                    if (LiteTouchesDoorHeader(startPanel, endPanel, metaLite))
                    {
                        metaLite.Stops.BottomStop = doorBottomStop;
                        // The door frame's continuous type, when set, replaces the one from the
                        // framing system for any lite it touches.
                        if (df.ContinuousType.HasValue)
                            metaLite.Stops.ContinuousType = df.ContinuousType.Value;
                    }
                    // Lites whose first panel is the entrance's start panel, with a LeftDoorJamb
                    // vertical to their left, get the left stop.
                    if (LiteTouchesLeftDoorJamb(startPanel, metaLite))
                    {
                        metaLite.Stops.LeftStop = doorLHStop;
                        if (df.ContinuousType.HasValue)
                            metaLite.Stops.ContinuousType = df.ContinuousType.Value;
                    }
                    // The right stop goes to a lite ending at the entrance's end panel beside a
                    // RightDoorJamb. It also goes to a lite starting at that panel whose vertical
                    // at index endPanel is a LeftDoorJamb.
                    if (LiteTouchesRightDoorJamb(endPanel, metaLite) || LiteTouchesConsecutiveLeftDoorJamb(endPanel, metaLite))
                    {
                        metaLite.Stops.RightStop = doorRHStop;
                        if (df.ContinuousType.HasValue)
                            metaLite.Stops.ContinuousType = df.ContinuousType.Value;
                    }
                    // Lites in the panel range whose top horizontal is a TransomHeader get the
                    // frame's top stop.
                    if (LiteTouchesTransomHeader(startPanel, endPanel, metaLite))
                    {
                        metaLite.Stops.TopStop = doorTopStop;
                        if (df.ContinuousType.HasValue)
                            metaLite.Stops.ContinuousType = df.ContinuousType.Value;
                    }
                }
            }
        }

        /// <summary>
        /// The cut fragments feed drawing and cut list output, and DaylightOpeningRegion ends as
        /// the glass area left after all stops. DaylightOpeningRegionWithoutStops keeps the uncut
        /// shape.
        /// </summary>
        public void CreateStopFragments()
        {
            foreach (var metaLite in _metadata.Lites)
            {
                if (metaLite.IsDoorLeafLite)
                    continue;

                // Reports E018 and returns, so lites after this one in the list get no fragments
                // or opening size.
                if (metaLite.DaylightOpeningRegion == null)
                {
                    _metadata.AddElevationError(metaLite.ElevationId, "E018", ErrorSeverity.Error, "CreateTopStopRegion could not create stop because the lite (" + metaLite.LocationLabel + ")'s property: (DaylightOpeningRegion) was null");
                    return;
                }

                // Cloned before any cuts, because each Create*StopRegion call replaces
                // DaylightOpeningRegion with the reduced region.
                metaLite.DaylightOpeningRegionWithoutStops = (Region)metaLite.DaylightOpeningRegion.Clone();
                
                var stops = metaLite.Stops;
                // The order of cuts decides which stop owns each corner. When the stops are
                // Horizontal, top and bottom are cut first and run the full width, and the side
                // stops fit between them. Otherwise the sides are cut first and run the full
                // height, and top and bottom fit between them.
                if(stops.ContinuousType == FendeVio.Models.ContinuousType.Horizontal) 
                {
                    if (stops.HasTop)
                        CreateTopStopRegion(metaLite);
                    if (stops.HasBottom)
                        CreateBottomStopRegion(metaLite);
                    if (stops.HasLeft)
                        CreateLeftRightStopRegion(metaLite, Side.Left);
                    if (stops.HasRight)
                        CreateLeftRightStopRegion(metaLite, Side.Right);
                }
                else
                {
                    if (stops.HasLeft)
                        CreateLeftRightStopRegion(metaLite, Side.Left);
                    if (stops.HasRight)
                        CreateLeftRightStopRegion(metaLite, Side.Right);
                    if (stops.HasTop)
                        CreateTopStopRegion(metaLite);
                    if (stops.HasBottom)
                        CreateBottomStopRegion(metaLite);
                }

                // Measured after all cuts, so these are the values of the opening inside the
                // stops.
                metaLite.DayLightOpeningX = metaLite.DaylightOpeningRegion.GetMinX();
                var topBottomPoints = metaLite.DaylightOpeningRegion.GetTopBottomPoints().Item2;
                // Item2 holds the bottom points. The width is the straight distance from the first
                // to the last bottom point; for example, (0,0) to (30,0) gives 30 however many
                // points lie between.
                metaLite.DayLightOpeningWidth = topBottomPoints.First().DistanceTo(topBottomPoints.Last());
            }
        }

        /// <summary>
        /// Walks each segment of the current region's bottom edge and builds a four-sided strip
        /// from the segment up to an offset copy of it. The strip is subtracted from the opening;
        /// the points are read once, before any of these cuts.
        /// </summary>
        public void CreateBottomStopRegion(MetaLite lite)
        {
            var stops = lite.Stops;
            var (topPoints, bottomPoints) = lite.DaylightOpeningRegion.GetTopBottomPoints();
            List<Point3D> pointToWorkWith = bottomPoints;

            // Returns early with an E020 warning when the profile is zero, leaving the region
            // unchanged.
            var stopProfile = stops.BottomStop.Profile;
            if (JobAlertIfStopProfileIsZero(lite.ElevationId, stops.BottomStop.Name, stopProfile, _metadata))
                return;

            for (int i = 0; i < pointToWorkWith.Count - 1; i++)
            {
                Point3D pointLowLeft = (Point3D)pointToWorkWith[i].Clone();
                Point3D pointLowRight = (Point3D)pointToWorkWith[i + 1].Clone();
                Vector3D vectorToRight = new Vector3D(pointLowLeft, pointLowRight);
                Vector3D vectorOnLeft = i > 0 ? new Vector3D(pointToWorkWith[i - 1], pointLowLeft) : null;
                Vector3D vectorOnRight = (i + 2) < pointToWorkWith.Count ? new Vector3D(pointLowRight, pointToWorkWith[i + 2]) : null;

                //Corners
                double angleAxis1 = MathHelper.HalfPI;
                double lengthAtAngle1 = stopProfile;
                //if left side of daylightOpeningRegion has not been added to yet
                if (i == 0 && !new Vector3D(bottomPoints[0], topPoints[0]).Angle.AreApproximatelySame(MathHelper.HalfPI))
                {
                    // A left side that is not vertical means the region is slanted or pointed
                    // there. The left end then slides along the first top segment instead of
                    // moving straight up, so the strip stays inside the shape.
                    Vector3D vecSide = new Vector3D(topPoints[0], topPoints[1]);
                    angleAxis1 = vecSide.Angle;
                    // cos(π − (|θ| + π/2)) equals sin|θ|, so the length is profile / sin|θ| and
                    // the rise along that line equals the profile. For example, θ = 30° and
                    // profile 1 give length 2, which rises 2·0.5 = 1.
                    double triangleAdjustment1 = Math.Cos(Math.PI - (Math.Abs(vecSide.Angle) + MathHelper.HalfPI));
                    lengthAtAngle1 = stopProfile / triangleAdjustment1;
                }

                // At an interior vertex both adjacent segments are passed, so the offset at a
                // shared vertex depends on both segments.
                if (vectorOnLeft != null)
                    GeneratorHelpers.TransformPointDownFromTwoVectors(stopProfile, vectorToRight, vectorOnLeft, pointLowLeft);
                else
                    GeneratorHelpers.TransformPointOnAngleAxis(angleAxis1, lengthAtAngle1, pointLowLeft);


                //Corners
                //if right side of daylightOpeningRegion has not been added to yet
                double angleAxis2 = MathHelper.HalfPI;
                double lengthAtAngle2 = stopProfile;
                // Same as the left end: a non-vertical right side makes the right end slide along
                // the last top segment.
                if (i == pointToWorkWith.Count - 2 && !new Vector3D(bottomPoints.Last(), topPoints.Last()).Angle.AreApproximatelySame(MathHelper.HalfPI))
                {
                    Vector3D vecRight = new Vector3D(topPoints.Last(), topPoints[topPoints.Count - 2]);
                    angleAxis2 = vecRight.Angle;
                    double triangleAdjustment2 = Math.Cos(Math.PI - (Math.Abs(vecRight.Angle) + MathHelper.HalfPI));
                    lengthAtAngle2 = stopProfile / triangleAdjustment2;
                }

                if (vectorOnRight != null)
                    GeneratorHelpers.TransformPointDownFromTwoVectors(stopProfile, vectorOnRight, vectorToRight, pointLowRight);
                else
                    GeneratorHelpers.TransformPointOnAngleAxis(angleAxis2, lengthAtAngle2, pointLowRight);

                // Ring of offset left, offset right, original right and original left, closed by
                // repeating the first point.
                Region stopRegion = new Region(new LinearPath(new List<Point3D>() { pointLowLeft, pointLowRight, (Point3D)pointToWorkWith[i + 1].Clone(), (Point3D)pointToWorkWith[i].Clone(), (Point3D)pointLowLeft.Clone() }));

                stops.BottomStopPoints = new MetaHorizontalFragment(stopRegion, vectorToRight, TrianglePointDirection.NotATriangle);

                // When the difference is empty the region is kept unchanged. Only the first
                // resulting piece is kept.
                var withoutStops = Region.Difference(lite.DaylightOpeningRegion, stopRegion);
                if (withoutStops.Length != 0)
                    lite.DaylightOpeningRegion = withoutStops[0];
            }

        }

        /// <summary>
        /// Mirrors CreateBottomStopRegion on the top edge, moving points down. Each segment's strip
        /// is added to TopStopFragments instead of replacing a single field.
        /// </summary>
        public void CreateTopStopRegion(MetaLite lite)
        {
            var stops = lite.Stops;
            var (topPoints, bottomPoints) = lite.DaylightOpeningRegion.GetTopBottomPoints();
            List<Point3D> pointToWorkWith = topPoints;

            var stopProfile = stops.TopStop.Profile;
            if (JobAlertIfStopProfileIsZero(lite.ElevationId, stops.TopStop.Name, stopProfile, _metadata))
                return;

            for (int i = 0; i < pointToWorkWith.Count - 1; i++)
            {
                Point3D pointTopLeft = (Point3D)pointToWorkWith[i].Clone();
                Point3D pointTopRight = (Point3D)pointToWorkWith[i + 1].Clone();
                Vector3D vectorToRight = new Vector3D(pointTopLeft, pointTopRight);
                Vector3D vectorOnLeft = i > 0 ? new Vector3D(pointToWorkWith[i - 1], pointTopLeft) : null;
                Vector3D vectorOnRight = (i + 2) < pointToWorkWith.Count ? new Vector3D(pointTopRight, pointToWorkWith[i + 2]) : null;

                //Corners
                double angleAxis1 = -(Math.PI / 2);
                // The default drop comes from the helper using the segment's angle, not the raw
                // profile, so sloped top segments get their own shift.
                double lengthAtAngle1 = GeneratorHelpers.GetVerticalShiftLengthFromVector(stopProfile, vectorToRight.Angle);
                //if left side of daylightOpeningRegion has not been added to yet
                if (i == 0 && topPoints[0] == bottomPoints[0])
                {
                    // When the first top and bottom points compare equal, the region closes to a
                    // point on the left. The end then slides along the first bottom segment.
                    angleAxis1 = new Vector3D(bottomPoints[0], bottomPoints[1]).Angle;
                    // Same length as in the bottom cut: profile / sin|θ|, here with θ taken from
                    // the top segment.
                    double triangleAdjustment1 = Math.Cos(Math.PI - (Math.Abs(vectorToRight.Angle) + MathHelper.HalfPI));
                    lengthAtAngle1 = stopProfile / triangleAdjustment1;
                }

                if (vectorOnLeft != null)
                    GeneratorHelpers.TransformPointDownFromTwoVectors(stopProfile, vectorToRight, vectorOnLeft, pointTopLeft);
                else
                    GeneratorHelpers.TransformPointOnAngleAxis(angleAxis1, lengthAtAngle1, pointTopLeft);


                //Corners
                double lengthAtAngle2 = GeneratorHelpers.GetVerticalShiftLengthFromVector(stopProfile, vectorToRight.Angle);
                double angleAxis2 = -(Math.PI / 2);
                // Right end counterpart: used when the last top and bottom points are equal,
                // sliding along the last bottom segment.
                if (i == pointToWorkWith.Count - 2 && topPoints.Last() == bottomPoints.Last())
                {
                    angleAxis2 = new Vector3D(bottomPoints.Last(), bottomPoints[bottomPoints.Count - 2]).Angle;
                    double triangleAdjustment2 = Math.Cos(Math.PI - (Math.Abs(vectorToRight.Angle) + MathHelper.HalfPI));
                    lengthAtAngle2 = stopProfile / triangleAdjustment2;
                }

                if (vectorOnRight != null)
                    GeneratorHelpers.TransformPointDownFromTwoVectors(stopProfile, vectorOnRight, vectorToRight, pointTopRight);
                else
                    GeneratorHelpers.TransformPointOnAngleAxis(angleAxis2, lengthAtAngle2, pointTopRight);

                Region stopRegion = new Region(new LinearPath(new List<Point3D>() { pointTopLeft, pointTopRight, (Point3D)pointToWorkWith[i + 1].Clone(), (Point3D)pointToWorkWith[i].Clone(), (Point3D)pointTopLeft.Clone() }));
                var mfT = new MetaHorizontalFragment(stopRegion, vectorToRight, TrianglePointDirection.NotATriangle);
                stops.TopStopFragments.Add(mfT);

                var withoutStops = Region.Difference(lite.DaylightOpeningRegion, stopRegion);
                if (withoutStops.Length != 0)
                    lite.DaylightOpeningRegion = withoutStops[0];
            }
        }

        /// <summary>
        /// Builds one strip along a vertical side, from its top point to its bottom point. A side
        /// that is not approximately vertical gets no stop at all.
        /// </summary>
        private void CreateLeftRightStopRegion(MetaLite lite, Side sideOfGlass)
        {
            var stops = lite.Stops;
            var (topPoints, bottomPoints) = lite.DaylightOpeningRegion.GetTopBottomPoints();
            List<Point3D> pointToWorkWith;
            Vector3D sideVec;
            double stopProfile;
            AssemblyBaseWithProfile associatedProfile;
            if (sideOfGlass == Side.Left)
            {
                if (!(new Vector3D(bottomPoints[0], topPoints[0]).Angle).AreApproximatelySame(MathHelper.HalfPI))
                    return;

                associatedProfile = stops.LeftStop;
                stopProfile = stops.LeftStop.Profile;
                // Negated so the offset below points the other way. For a downward side the axis
                // angle is −π/2 − π/2 = −π, and the negative length turns that into a move toward
                // +x, into the opening.
                stopProfile *= -1;
                // The top edge's direction at this side; the top corner is moved along it so the
                // strip ends on a sloped top edge.
                sideVec = new Vector3D(topPoints[0], topPoints[1]);
                pointToWorkWith = new List<Point3D>() { topPoints[0], bottomPoints[0] };
            }
            else
            {
                if (!(new Vector3D(bottomPoints.Last(), topPoints.Last()).Angle).AreApproximatelySame(MathHelper.HalfPI))
                    return;
                associatedProfile = stops.RightStop;
                stopProfile = stops.RightStop.Profile;
                sideVec = new Vector3D(topPoints[topPoints.Count - 2], topPoints[topPoints.Count - 1]);
                pointToWorkWith = new List<Point3D>() { topPoints.Last(), bottomPoints.Last() };
            }
            // Negating the left profile keeps zero at zero, so the zero check works for both
            // sides.
            if(JobAlertIfStopProfileIsZero(lite.ElevationId, associatedProfile.Name, stopProfile, _metadata))
                return;

            // pointToWorkWith always holds two points here, so this loop runs once.
            for (int i = 0; i < pointToWorkWith.Count - 1; i++)
            {
                Point3D pointTopLeft = (Point3D)pointToWorkWith[i].Clone();
                Point3D pointTopRight = (Point3D)pointToWorkWith[i + 1].Clone();
                Vector3D vectorToRight = new Vector3D(pointTopLeft, pointTopRight);
                
                double angleAxis = vectorToRight.Angle - MathHelper.HalfPI;
                if (sideVec != null)
                {
                    // The helper turns the profile into a shift along the top edge's angle; the
                    // sign is flipped to match the side's offset direction.
                    double verticalShiftLength = GeneratorHelpers.GetVerticalShiftLengthFromVector(stopProfile, sideVec.Angle);
                    verticalShiftLength *= -1;
                    GeneratorHelpers.TransformPointOnAngleAxis(sideVec.Angle, verticalShiftLength, pointTopLeft);
                }
                else
                {
                    GeneratorHelpers.TransformPointOnAngleAxis(angleAxis, stopProfile, pointTopLeft);
                }
                // The bottom point moves straight across along −π by the signed profile.
                GeneratorHelpers.TransformPointOnAngleAxis(angleAxis, stopProfile, pointTopRight);

                var points = new List<Point3D>() { pointTopLeft, pointTopRight, (Point3D)pointToWorkWith[i + 1].Clone(), (Point3D)pointToWorkWith[i].Clone(), (Point3D)pointTopLeft.Clone() };
                Region stopRegion;
                if(sideOfGlass == Side.Left)
                {
                    // The left strip is a mirror image of the right one, which flips its winding;
                    // reversing the points restores the same winding.
                    points.Reverse();
                    stopRegion = new Region(new LinearPath(points));
                    stops.LeftStopPoints = new MetaVerticalFragment(stopRegion);
                    
                }
                else
                {
                    stopRegion = new Region(new LinearPath(points));
                    stops.RightStopPoints = new MetaVerticalFragment(stopRegion);
                }
                // As in the other cuts, an empty difference leaves the region unchanged.
                var withoutStops = Region.Difference(lite.DaylightOpeningRegion, stopRegion);
                if (withoutStops.Length != 0)
                    lite.DaylightOpeningRegion = withoutStops[0];

            }
        }

        /// <summary>
        /// Exact comparison with zero. E020 is added at most once per elevation however many
        /// zero-profile stops it has, and a null assembly name is shown as n/a.
        /// </summary>
        private static bool JobAlertIfStopProfileIsZero(string elevationId, string assemblyName, double stopProfile, ElevationMetadata metadata)
        {
            if (stopProfile != 0) 
                return false;

            if (!metadata.ElevationAlreadyContainsThisError(elevationId, "E020"))
                metadata.AddElevationError(elevationId, "E020", ErrorSeverity.Warning, "The glass stop assembly (" + (assemblyName ?? "n/a") + ") has a profile of 0. For it to appear on the drawing and cut list it must be greater then 0.");
            return true;
        }

        private FramingSystemComponent GetStopAssembly(FramingSystem framingSystem)
        {
            // Takes the first GlassStop of order 0 in the system's assembly list.
            var stopAssembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.GlassStop && a.Order == 0);
            if (stopAssembly == null)
            {
                // The created stop has profile 0, so a system without an order-0 glass stop yields
                // lites that report E020 when cut.
                stopAssembly = (FramingSystemComponent)AssemblyFactory.Create(AssemblyType.GlassStop);
                stopAssembly.Profile = 0;
            }

            return stopAssembly;
        }

        /// <summary>
        /// True for a lite sharing any panel in the inclusive range whose bottom horizontal is a
        /// DoorHeader, meaning it sits on top of the header.
        /// </summary>
        public bool LiteTouchesDoorHeader(int startPanel, int endPanel, MetaLite lite)
        {
            return lite.PanelNumbers.Any(p => p >= startPanel && p <= endPanel)
                && lite.BottomHorizontal != null
                && lite.BottomHorizontal.Assembly.Type == AssemblyType.DoorHeader;
        }

        /// <summary>
        /// The code treats Verticals[p - 1] as the vertical left of panel p, so this checks the
        /// vertical before the entrance's start panel.
        /// </summary>
        public bool LiteTouchesLeftDoorJamb(int startPanel, MetaLite lite)
        {
            return !lite.IsDoorLeafLite &&
                lite.PanelNumbers.First() == startPanel
                && _metadata.Verticals[startPanel - 1].Assembly.Type == AssemblyType.LeftDoorJamb;
        }

        /// <summary>
        /// Verticals[endPanel] is read as the vertical right of the end panel.
        /// </summary>
        public bool LiteTouchesRightDoorJamb(int endPanel, MetaLite lite)
        {
            return !lite.IsDoorLeafLite &&
                lite.PanelNumbers.Last() == endPanel
                && _metadata.Verticals[endPanel].Assembly.Type == AssemblyType.RightDoorJamb;
        }

        /// <summary>
        /// True when the lite starts at the entrance's end panel and the vertical at index endPanel
        /// is a LeftDoorJamb.
        /// </summary>
        public bool LiteTouchesConsecutiveLeftDoorJamb(int endPanel, MetaLite lite)
        {
            return !lite.IsDoorLeafLite &&
                lite.PanelNumbers.First() == endPanel
                && _metadata.Verticals[endPanel].Assembly.Type == AssemblyType.LeftDoorJamb;
        }

        /// <summary>
        /// True for a lite in the panel range whose top horizontal is a TransomHeader.
        /// </summary>
        public bool LiteTouchesTransomHeader(int startPanel, int endPanel, MetaLite lite)
        {
            return lite.PanelNumbers.Any(p => p >= startPanel && p <= endPanel)
                && lite.TopHorizontal != null
                && (lite.TopHorizontal.Assembly).Type == AssemblyType.TransomHeader;
        }
    }
}
