/*
 * Builds the metadata for one elevation of a job. It validates the elevation and seeds a new
 * metadata object with panels and the verticals between them. It then hands that object to a chain
 * of generators for entrances, verticals, widths, bulkheads, panels, rakes, regions, receptors,
 * horizontals, door leaves, lites, windows, alternates and exclusions, and splicing comes last.
 * Afterwards it computes area, perimeter, glass footage and joint totals and records size mismatch
 * warnings. The two pair classes compare their coordinates within a 0.00001 tolerance.
 */
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using System;
using System.Collections.Generic;
using System.Threading;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using devDept.Geometry;
using Point = devDept.Geometry.Point3D;
using System.Linq;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Bottom and top Y of a lite. Two pairs are equal when each value differs by less than
    /// 0.00001, so (10.000001, 50) equals (10, 50).
    /// </summary>
    public class LiteTopAndBottomYCoordinatesPair : IEquatable<LiteTopAndBottomYCoordinatesPair>
    {
        public double BottomY { get; set; }
        public double TopY { get; set; }

        public LiteTopAndBottomYCoordinatesPair(double bottomY, double topY)
        {
            BottomY = bottomY;
            TopY = topY;
        }

        public bool Equals(LiteTopAndBottomYCoordinatesPair other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Math.Abs(BottomY - other.BottomY) < 0.00001 &&
                   Math.Abs(TopY - other.TopY) < 0.00001;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact runtime type match is required, so an instance of a derived class never
            // equals an instance of this class.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((LiteTopAndBottomYCoordinatesPair)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap instead of throwing if the build uses
                // checked arithmetic.
                return (BottomY.GetHashCode() * 397) ^ TopY.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Left and right X of a lite. Equality uses the same 0.00001 tolerance per value as the Y
    /// pair.
    /// </summary>
    public class LiteRightAndLeftXCoordinatesPair : IEquatable<LiteRightAndLeftXCoordinatesPair>
    {
        public double LeftX { get; set; }
        public double RightX { get; set; }

        public LiteRightAndLeftXCoordinatesPair(double leftX, double rightX)
        {
            LeftX = leftX;
            RightX = rightX;
        }

        public bool Equals(LiteRightAndLeftXCoordinatesPair other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Math.Abs(LeftX - other.LeftX) < 0.00001 &&
                   Math.Abs(RightX - other.RightX) < 0.00001;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((LiteRightAndLeftXCoordinatesPair)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (LeftX.GetHashCode() * 397) ^ RightX.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Runs the generator passes in a fixed order, and each pass reads what earlier passes wrote
    /// into the shared metadata, so reordering calls changes results. One instance holds one
    /// metadata object and is overwritten on each call, so it is not reentrant.
    /// </summary>
    public class ElevationMetadataGenerator
    {
        /// <summary>
        /// Replaced by InitializeMetadata at the start of each GenerateMetadata call and returned
        /// at its end. Every generator built in that call receives this same object.
        /// </summary>
        private ElevationMetadata metadata;
        private readonly IErrorLogger _errorLogger;

        public ElevationMetadataGenerator(IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Rejects an unknown elevation id and a non-positive quantity, panel count, width or
        /// height before anything is built. Cancellation is checked at four fixed points, and the
        /// token is also handed to the lite and operable window generators.
        /// </summary>
        public ElevationMetadata GenerateMetadata(string elevationId, FramingSystem framingSystem, Job job, CancellationToken cancellationToken)
        {
            #region Validation
            // FirstOrDefault gives null when no elevation has the id, and the next check turns
            // that into an ArgumentNullException.
            Elevation elevation = job.Elevations.Where(e => e.Id == elevationId).FirstOrDefault();

            if (elevation == null)
            {
                throw new ArgumentNullException("elevation");
            }

            if (elevation.Quantity <= 0)
            {
                throw new InvalidOperationException("Invalid elevation quantity");
            }

            if (elevation.NumberOfPanels <= 0)
            {
                throw new InvalidOperationException("Invalid number of panels in elevation");
            }

            if (elevation.OriginalWidth <= 0)
            {
                throw new InvalidOperationException("Invalid elevation width");
            }

            if (elevation.OriginalHeight <= 0)
            {
                throw new InvalidOperationException("Invalid elevation height");
            }

            #endregion

            // Must run before any generator is constructed, because each one is given the metadata
            // object created here.
            InitializeMetadata(elevation, framingSystem, job.Entrances, job);

            //Entrances must go first because they define Sill and Head elevation regions.
            EntranceGenerator entranceGenerator = new EntranceGenerator(elevation, framingSystem, metadata, job.Entrances);
            entranceGenerator.DefineEntranceMetadata();

            VerticalAssembliesGenerator verticalGenerator = new VerticalAssembliesGenerator(elevation, framingSystem, metadata);
            verticalGenerator.DefineDefaultVerticalAssemblies();

            FixedWidthGenerator fixedWidthGenerator = new FixedWidthGenerator(elevation, metadata);
            fixedWidthGenerator.DefineFixedWidth();

            ColumnCaulkJointsGenerator columnCaulkJointsGenerator = new ColumnCaulkJointsGenerator(elevation, framingSystem, metadata);
            columnCaulkJointsGenerator.DefineColumnCaulkJointsAndSide();

            //Space between elevation top and first meta panel.
            BulkheadGenerator bulkheadGenerator = new BulkheadGenerator(elevation, metadata);
            bulkheadGenerator.DefineBulkheadMetadata();

            PanelGenerator panelGenerator = new PanelGenerator(elevation, metadata);
            panelGenerator.DefineTopYForPanels();
            panelGenerator.DefineFixedPanelMetadata();
            panelGenerator.DefineDefaultPanelWidths();

            // Subframe jambs are added by the entrance generator created earlier, and only after
            // the panel pass has run.
            entranceGenerator.DefineSubframeJambs();

            cancellationToken.ThrowIfCancellationRequested();

            NewRakeGenerator rakeGenerator = new NewRakeGenerator(elevation, framingSystem, metadata);
            rakeGenerator.CreateRakeRegions();

            RegionGenerator regionGenerator = new RegionGenerator(elevation, framingSystem, metadata);
            regionGenerator.CreateElevationRegion();
            regionGenerator.RemoveCaulkRegionFromSillForEntrances();

            MetaReceptorGenerator metaReceptorGenerator = new MetaReceptorGenerator(elevation, framingSystem, metadata);
            metaReceptorGenerator.DefineMetaReceptors();

            // Kept alive past this point: the same instance later builds back member runs, the
            // plate and cover fragments, and splices them.
            VerticalGenerator verticalGenerator2 = new VerticalGenerator(elevation, framingSystem, metadata, _errorLogger);
            verticalGenerator2.DefineVerticalYValues();

            cancellationToken.ThrowIfCancellationRequested();

            // Regions on meta columns are built only after vertical Y values exist and before
            // horizontals are defined.
            regionGenerator.CreateRegionsOnMetaColumns();
            regionGenerator.RemoveRegionsFromMetaColumns();

            HorizontalGenerator horizontalGenerator = new HorizontalGenerator(elevation, framingSystem, metadata);
            horizontalGenerator.DefineHorizontals();

            AdjustmentGenerator adjustmentGenerator = new AdjustmentGenerator(elevation, framingSystem, metadata);
            adjustmentGenerator.AdjustVerticalRegionHeightByReceptorTrimValues();

            verticalGenerator2.DefineBackMemberRuns();
            verticalGenerator2.CreateBackMemberFragments();
            verticalGenerator2.CreatePressurePlateFragments();
            verticalGenerator2.CreateFaceCoverFragments();

            #region Entrances
            // Each entrance gets its daylight opening region. A subframe entrance takes the
            // AddSubFrame result as its opening minus the subframe; any other entrance reuses the
            // full opening. A present door leaf becomes a PairDoor for Hand.Pair or a StandardDoor
            // otherwise, and fills in its own metadata.
            foreach (MetaEntrance metaEntrance in metadata.Entrances)
            {
                metaEntrance.DaylightOpeningRegion = MetaEntrance.GetDaylightOpeningRegion(metaEntrance, metadata);

                if (metaEntrance.IsSubframe)
                {
                    MetaSubFrame metaSubFrame = new MetaSubFrame();
                    metaEntrance.DaylightOpeningRegionMinusSubFrame = metaSubFrame.AddSubFrame(metaEntrance, framingSystem);
                    metaEntrance.MetaSubFrame = metaSubFrame;
                }
                else
                {
                    metaEntrance.DaylightOpeningRegionMinusSubFrame = metaEntrance.DaylightOpeningRegion;
                }

                DoorLeaf doorLeaf1 = metaEntrance.DoorLeaf1;

                if (doorLeaf1 != null)
                {
                    MetaDoorLeaf metaDoorLeaf;

                    if (doorLeaf1.Hand == Hand.Pair)
                    {
                        metaDoorLeaf = new PairDoor(doorLeaf1);
                    }
                    else
                    {
                        metaDoorLeaf = new StandardDoor(doorLeaf1);
                    }

                    metaDoorLeaf.DefineMetadata(elevation, metadata, metaEntrance, _errorLogger);
                    metaEntrance.MetaDoorLeaf = metaDoorLeaf;
                }
            }
            #endregion

            // Lites are defined after door leaves. The same instance is reused after stops are
            // attached, for regions, glazing, points and non-rectangular checks, and again at the
            // end to splice adaptors.
            LiteGenerator liteGenerator = new LiteGenerator(elevation, framingSystem, metadata, job, cancellationToken);
            liteGenerator.DefineLites();

            StopAdapterGenerator stopGenerator = new StopAdapterGenerator(elevation, framingSystem, metadata);
            stopGenerator.AddStopsToMetaLites();
            stopGenerator.CreateStopFragments();

            // Lite regions are cut from daylight openings only after stops have been added to the
            // meta lites.
            liteGenerator.CreateLiteRegionFromDaylightOpeningRegion();
            liteGenerator.DefineGlazing();
            liteGenerator.CreatePointsForLites();
            liteGenerator.DetermineNonRectangularLites();

            OperableWindowGenerator operableWindowGenerator = new OperableWindowGenerator(elevation, framingSystem, metadata, job, _errorLogger, cancellationToken);
            operableWindowGenerator.DetermineOperableWindows();

            AlternateGenerator alternateGenerator = new AlternateGenerator(elevation, metadata);
            alternateGenerator.AlternateElements();

            ExcludeGenerator excludeGenerator = new ExcludeGenerator(elevation, framingSystem, metadata);
            excludeGenerator.ExcludeElements();

            // Splicing runs last so that fragments removed by the alternate and exclude passes are
            // not joined back in. Head/sill splices go before the face cover and plate splices,
            // whose pass numbers the pieces of both.
            horizontalGenerator.SpliceHorizontals();
            horizontalGenerator.SplicePressurePlatesAndFaceCovers();
            verticalGenerator2.SpliceFragments(); //splices together VIPs and PVs (BackMember, PressurePlate, FaceCover)
            metaReceptorGenerator.SpliceFragments();

            liteGenerator.SpliceContinuousAdaptors();

            // Both regions are read for area and perimeter just below. A missing one throws
            // NullReferenceException naming the field.
            if (metadata.ElevationRegion == null)
            {
                throw new NullReferenceException("metadata.ElevationRegion is null");
            }

            if (metadata.ElevationMinusCaulkRegion == null)
            {
                throw new NullReferenceException("metadata.ElevationMinusCaulkRegion is null");
            }

            Point center;

            // GetArea also yields a centroid through center, which is not used.
            metadata.ElevationRegionArea = metadata.ElevationRegion.GetArea(out center);
            metadata.ElevationMinusCaulkRegionPerimeter = metadata.ElevationMinusCaulkRegion.GetPerimeter();
            metadata.ElevationGlassPerimeter = CalculateGlassPerimeterForElevation(metadata.Lites);

            // JointCount is set before JointGenerator.DefineJoints runs.
            CalculateJoints(metadata, framingSystem);
            new JointGenerator(elevation, framingSystem, metadata).DefineJoints();

            // Compares the original sizes with the rough opening sizes the passes left in the
            // metadata.
            WarnIfFixedWidthOrHeightPanelsDoNotMatchElevation(elevation);

            cancellationToken.ThrowIfCancellationRequested();

            return metadata;
        }

        //Sum of door leaf lite rectangles and lite region perimeters.
        private double CalculateGlassPerimeterForElevation(List<MetaLite> lites)
        {
            // A door leaf lite uses the rectangle perimeter 2*(W+H), so 30 by 70 gives 200. Other
            // lites use their region perimeter. A 200 inch total becomes 16.67 and rounds to 17
            // feet.
            double total = 0;

            foreach (var meta in lites)
            {
                if (meta.IsDoorLeafLite)
                {
                    total += (meta.Width + meta.Height) * 2;
                }
                else
                {
                    total += meta.LiteRegionPerimeter;
                }
            }

            // Convert from inches to linear feet.
            return Math.Round(total / 12);
        }

        /// <summary>
        /// E011 is recorded for a width mismatch only when unmodified panels are not made equal.
        /// E012 is recorded for any height mismatch, using exact double comparison. Example: a
        /// punch opening 84 high whose subframe face cover profile is 2 has a rough height of 86
        /// and gets E012.
        /// </summary>
        private void WarnIfFixedWidthOrHeightPanelsDoNotMatchElevation(Elevation elevation)
        {
            if (!elevation.MakeUnmodifiedPanelsEqual && elevation.OriginalWidth != metadata.RoughOpeningWidth)
            {
                metadata.AddElevationError(elevation.Id, "E011",
                        ErrorSeverity.Warning, new object[] { elevation.OriginalWidth, metadata.RoughOpeningWidth, elevation.Name });
            }

            if (elevation.OriginalHeight != metadata.RoughOpeningHeight)
            {
                metadata.AddElevationError(elevation.Id, "E012",
                        ErrorSeverity.Warning, new object[] { elevation.OriginalHeight, metadata.RoughOpeningHeight });
            }
        }

        /// <summary>
        /// Counts two joints per distinct HorizontalGroupId across all panel horizontals. With a
        /// framing system it adds two per back member run of each vertical, and subtracts two per
        /// vertical when sill and head joints are excluded. Example: 3 groups and 4 verticals of
        /// one run each give 6 + 8 = 14, or 14 - 8 = 6 with the exclusion. With no framing system
        /// it returns before JointCount is written.
        /// </summary>
        private void CalculateJoints(ElevationMetadata md, FramingSystem framingSystem)
        {
            int joints = 0;

            var horizontals = md.Panels.SelectMany(p => p.Horizontals);
            var groups = horizontals.GroupBy(h => h.HorizontalGroupId);

            //Every horizontal element has a horizontalGroupId - 2 joints for each element.
            foreach (var group in groups)
            {
                joints += 2;
            }

            if (framingSystem == null)
            {
                return;
            }

            foreach (var vip in md.Verticals)
            {
                joints += 2 * vip.BackMemberRuns.Count;

                if (!framingSystem.IncludeVerticalJointsAtSillAndHead)
                {
                    joints -= 2;
                }
            }

            metadata.JointCount = joints;
        }

        /// <summary>
        /// Creates the shared metadata object and sets id, code, finish colour and rough opening
        /// sizes. Punch openings leave FramingSystem unset and may enlarge the rough height. Other
        /// elevations require a framing system and copy its default glass bites onto every one of
        /// its assemblies, changing the FramingSystem object itself.
        /// </summary>
        private void InitializeMetadata(Elevation elevation, FramingSystem framingSystem, List<Entrance> jobEntranceSystems, Job job)
        {
            metadata = new ElevationMetadata();
            metadata.ElevationId = elevation.Id;
            metadata.Code = elevation.Code;

            // Finish is required because its name becomes FramingSystemColor.
            if (job.Finish == null)
            {
                throw new NullReferenceException("job.Finish is null");
            }

            metadata.FramingSystemColor = job.Finish.Name;
            metadata.RoughOpeningHeight = elevation.OriginalHeight;

            if (elevation.IsPunchOpening)
            {
                // Only the first entrance command of a punch opening is looked at.
                List<EntranceCommand> entranceCommands = elevation.Commands.OfType<EntranceCommand>().ToList();

                if (entranceCommands != null && entranceCommands.Count != 0)
                {
                    EntranceCommand entranceCommand = entranceCommands.First();
                    Entrance entrance = jobEntranceSystems.FirstOrDefault(e => e.Id == entranceCommand.EntranceId);

                    // For a subframe door frame, the rough height grows by the face cover
                    // assembly's profile. When no face cover assembly exists it uses the frame's
                    // default profile instead, so 84 + 1.75 gives 85.75.
                    if (entrance.DoorFrame.FrameType == DoorFrameType.Subframe)
                    {
                        #region Get Profile of Face Cover Assembly and Update Rough Opening Height
                        var faceCoverComponent = entrance.DoorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorFaceCover);

                        double faceCoverProfile;

                        if (faceCoverComponent != null)
                        {
                            faceCoverProfile = entrance.DoorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorFaceCover).Profile;
                        }
                        else
                        {
                            faceCoverProfile = entrance.DoorFrame.DefaultProfile;
                        }
                        
                        metadata.RoughOpeningHeight = elevation.OriginalHeight + faceCoverProfile;
                        #endregion
                    }
                }
            }
            else
            {
                metadata.FramingSystem = framingSystem;

                if (framingSystem == null)
                {
                    throw new Exception("FramingSystem for elevation '" + elevation.Name + "' is missing from the job data. The system must be reassigned.");
                }

                foreach (var assembly in framingSystem.Assemblies)
                {
                    assembly.DefaultHorizontalGlassBite = framingSystem.DefaultHorizontalGlassBite;
                    assembly.DefaultVerticalGlassBite = framingSystem.DefaultVerticalGlassBite;
                }
            }

            metadata.RoughOpeningWidth = elevation.OriginalWidth;
            metadata.IsPunchOpening = elevation.IsPunchOpening;

            // Verticals are numbered 0 to N, one per panel boundary, so N panels get N + 1
            // verticals; 3 panels give verticals 0 through 3.
            for (int i = 0; i <= elevation.NumberOfPanels; i++)
            {
                metadata.Verticals.Add(new MetaVertical()
                {
                    ParentCommandId = "Vertical",
                    VerticalNumber = i
                });
            }

            // Panels are numbered from 1, so panel k lies between verticals k - 1 and k.
            for (int i = 1; i <= elevation.NumberOfPanels; i++)
            {
                metadata.Panels.Add(new MetaPanel()
                {
                    Number = i
                });
            }
        }
    }
}
