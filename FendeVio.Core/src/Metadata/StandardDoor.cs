/*
 * Lays out one hinged door leaf inside an entrance opening, then draws its handle and swing mark.
 * DefineMetadata must run first. It sets OpeningRegion, adds a rectangle for each stile, rail and
 * optional mid rail to RegionWrappers, and stores the full leaf rectangle in DoorSwingRegions and
 * LeafOutlines. It then adds glass stops and lites in the space left over. Draw reads that shared
 * state to place the handle on the latch stile, and to draw a chevron whose apex points to the
 * hinge side. Any exception inside DefineMetadata goes to the error logger, which can leave the
 * shared lists partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    public class StandardDoor : MetaDoorLeaf
    {
        public StandardDoor(DoorLeaf doorLeaf) : base(doorLeaf)
        {
        }

        /// <summary>
        /// Places the handle block, adds the swing chevrons, then hands on to the base drawing. It
        /// depends on RegionWrappers, OpeningRegion and DoorSwingRegions as DefineMetadata left
        /// them.
        /// </summary>
        public override void Draw(IList<Entity> entities, MetaDoorLeaf doorLeaf)
        {
            // Find the first latch stile, only need the 1st
            var elevationDLFrame = RegionWrappers.FirstOrDefault(dc => dc.Assembly.Type == AssemblyType.LockStile);
            double? handleLoc = null;

            if (elevationDLFrame != null)
            {
                // A region with no vertices yet is regenerated with a 0.01 tolerance so its X
                // extents can be measured.
                if (elevationDLFrame.Region.Vertices == null)
                {
                    elevationDLFrame.Region.Regen(0.01);
                }

                // The handle goes at the stile's horizontal midpoint. For example, a stile
                // spanning X 30 to 35 has length 5 and center 2.5, so the handle sits at X 32.5.
                if (elevationDLFrame.Region.Vertices?.Length > 3)
                {
                    var length = elevationDLFrame.Region.GetMaxX() - elevationDLFrame.Region.GetMinX();
                    var center = length / 2;
                    handleLoc = center + elevationDLFrame.Region.GetMinX();
                }
            }

            // Without a usable latch stile, the handle is put 1.25 in from the latch edge of the
            // opening. That is the left edge for right hand and the right edge for left hand,
            // matching the side DefineMetadata gives the lock stile assembly.
            if (handleLoc == null)
            {
                // Well this is the default put the next closest to center as we could
                if (DoorLeaf.Hand is Hand.RH or Hand.Right)
                {
                    handleLoc = OpeningRegion.GetMinX() + 1.25;
                }
                else
                {
                    handleLoc = OpeningRegion.GetMaxX() - 1.25;
                }
            }

            // The handle height is fixed and does not depend on the opening's Y extents.
            var handleY = 41.25;
            if (DoorLeaf.Hand is Hand.RH or Hand.Right)
            {
                // The right-hand block is built at the origin and mirrored in X before it is
                // moved. Mirroring after the translate would also flip the handle's X position to
                // the negative side.
                var handle = new BlockReference(0, 0, 0, "WBP_DoorHandleBlock", 0);
                handle.Scale(-1, 1, 1);
                handle.Translate((double)handleLoc, handleY, 0);
                entities.Add(handle);
            }
            else
            {
                var handle = new BlockReference((double)handleLoc, handleY, 0, "WBP_DoorHandleBlock", 0);
                entities.Add(handle);
            }

            // Swing marks are added to the list before the base class adds its own entities.
            CreateDoorSwings(DoorSwingRegions, entities);
            base.Draw(entities, doorLeaf);
        }


        /// <summary>
        /// Standard door always has 2 stiles
        /// 1 header rail
        /// 1 foot
        /// </summary>
        public override void DefineMetadata(Elevation elevation, ElevationMetadata metadata, MetaEntrance entrance, IErrorLogger errorLogger)
        {
            // Each check below throws into the catch at the end, so a bad entrance is logged and
            // the method returns without rethrowing.
            var sharedGenerator = new SharedGenerator();
            try
            {
                if (entrance.DaylightOpeningRegionMinusSubFrame == null)
                {
                    throw new Exception("DaylightOpeningRegionMinusSubFrame is null");
                }

                if (entrance.DoorLeaf1 == null)
                {
                    throw new Exception("DoorLeaf1 is null");
                }

                var doorLeaf = entrance.DoorLeaf1;
                // Only LH and RH (Left and Right as the leaf editor writes them) are laid out here,
                // because every step below assumes one hinge side and one latch side.
                if (doorLeaf.Hand is not (Hand.LH or Hand.RH or Hand.Left or Hand.Right))
                {
                    throw new Exception("StandardDoor must be of hand type LH or RH");
                }

                // #1. Build Opening
                OpeningRegion = entrance.DaylightOpeningRegionMinusSubFrame;
                // The leaf's left and right corners are taken from the first top point and from
                // the first and last bottom points. Every member below spans those X values.
                OpeningRegion = RemoveDeduct(entrance, OpeningRegion);

                var (tOLPoints, bOLPoints) = OpeningRegion.GetTopBottomPoints();
                var bOLPoint1 = tOLPoints.First();
                var minOpeningY = bOLPoints.First().Y;
                var minOpeningX = bOLPoints.First().X;
                var maxOpeningX = bOLPoints.Last().X;

                // #2. Selecting correct stile
                var hingeType = doorLeaf.Hand is Hand.LH or Hand.Left
                    ? AssemblyType.HingeStile
                    : AssemblyType.LockStile;
                // The hinge and lock variables mean the left and right stiles, not their function.
                // For left hand the hinge stile is on the left; for right hand the swap puts the
                // lock stile on the left and the hinge stile on the right.
                var latchType = doorLeaf.Hand is Hand.LH or Hand.Left
                    ? AssemblyType.LockStile
                    : AssemblyType.HingeStile;

                var hingeStileAssembly = sharedGenerator.GetDefaultDoorLeafAssemblyByType(doorLeaf, hingeType);
                var lockStileAssembly = sharedGenerator.GetDefaultDoorLeafAssemblyByType(doorLeaf, latchType);
                var headerAssembly = sharedGenerator.GetDefaultDoorLeafAssemblyByType(doorLeaf, AssemblyType.TopRail);
                var footAssembly = sharedGenerator.GetDefaultDoorLeafAssemblyByType(doorLeaf, AssemblyType.BottomRail);

                // #3. Start work from member geometry (OuterSW)
                var p1 = (Point3D)tOLPoints.First().Clone();
                var p2 = (Point3D)bOLPoints.First().Clone();
                // The left stile is Profile wide, measured inward from the opening's left edge.
                // With a left edge at X 0 and a profile of 5, it spans X 0 to 5 over the full leaf
                // height.
                var tHingePoint = new Point3D(p1.X + hingeStileAssembly.Profile, p1.Y);
                var bHingePoint = new Point3D(p2.X + hingeStileAssembly.Profile, p2.Y);

                var hingeStileRegion = new Region(new LinearPath(new List<Point3D>
                {
                    p2, bHingePoint, tHingePoint, p1, (Point3D)p2.Clone()
                }));
                RegionWrappers.Add(new DoorRegionsWrapper(hingeStileAssembly, hingeStileRegion, 1));

                // Get Lock Stile Regions
                var bRPoint1 = new Point3D(maxOpeningX, bOLPoints.First().Y);
                var bRPoint2 = new Point3D(maxOpeningX, tOLPoints.First().Y);
                var bRPoint3 = new Point3D(maxOpeningX - lockStileAssembly.Profile, tOLPoints.First().Y);
                var bRPoint4 = new Point3D(maxOpeningX - lockStileAssembly.Profile, bOLPoints.First().Y);

                var lockStileRegion = new Region(new LinearPath(new List<Point3D>
                {
                    bRPoint4,
                    bRPoint1,
                    bRPoint2,
                    bRPoint3,
                    (Point3D)bRPoint4.Clone()
                }));
                RegionWrappers.Add(new DoorRegionsWrapper(lockStileAssembly, lockStileRegion, 1));

                // Get Frame Head Regions
                var tRPoint1 = (Point3D)tHingePoint.Clone();
                // The top rail fits between the two stiles' inner edges and hangs down its own
                // Profile from the top of the leaf.
                var tRPoint2 = new Point3D(tRPoint1.X, tRPoint1.Y - headerAssembly.Profile);
                var tRPoint3 = new Point3D(bRPoint3.X, tRPoint1.Y - headerAssembly.Profile);
                var tRPoint4 = new Point3D(bRPoint3.X, tRPoint1.Y);

                var frameHeadRegion = new Region(new LinearPath(new List<Point3D>
                {
                    tRPoint2,
                    tRPoint3,
                    tRPoint4,
                    tRPoint1,
                    (Point3D)tRPoint2.Clone()
                }));
                RegionWrappers.Add(new DoorRegionsWrapper(headerAssembly, frameHeadRegion, 1));

                // Get Frame Foot Regions
                var bRPoint5 = (Point3D)bHingePoint.Clone();
                // The bottom rail also sits between the stiles and rises its Profile from the
                // opening's lowest Y.
                var bRPoint6 = new Point3D(minOpeningX + hingeStileAssembly.Profile, minOpeningY + footAssembly.Profile);
                var bRPoint7 = new Point3D(maxOpeningX - lockStileAssembly.Profile, minOpeningY + footAssembly.Profile);
                var bRPoint8 = new Point3D(maxOpeningX - lockStileAssembly.Profile, minOpeningY);

                var frameFootRegion = new Region(new LinearPath(new List<Point3D>
                {
                    bRPoint5,
                    bRPoint8,
                    bRPoint7,
                    bRPoint6,
                    (Point3D)bRPoint5.Clone()
                }));
                RegionWrappers.Add(new DoorRegionsWrapper(footAssembly, frameFootRegion, 1));

                // #8 Handle MidRail, geometry for Rail
                if (doorLeaf.HasMidRail)
                {
                    var railAssembly = sharedGenerator.GetDefaultDoorLeafAssemblyByType(doorLeaf, AssemblyType.MidRail);

                    // Despite its name, railCenter is the rail's lower edge. Take RailCenter 36,
                    // profile 4, bottom gap 0.5 and height deduct 1: that gives 36 - 2 + 0.5 + 0.5
                    // = 35, so the rail spans Y 35 to 39. The value is not offset by minOpeningY.
                    var railCenter = doorLeaf.RailCenter - railAssembly.Profile / 2.0
                                                         + doorLeaf.BottomDoorGap + (doorLeaf.DoorHeightDeduct / 2.0);
                    var rRealP1 = new Point3D(minOpeningX + hingeStileAssembly.Profile, railCenter);
                    var rRealP2 = new Point3D(minOpeningX + hingeStileAssembly.Profile, railCenter + railAssembly.Profile);
                    var rRealP3 = new Point3D(maxOpeningX - lockStileAssembly.Profile, railCenter + railAssembly.Profile);
                    var rRealP4 = new Point3D(maxOpeningX - lockStileAssembly.Profile, railCenter);

                    var railRegion = new Region(new LinearPath(new List<Point3D> { rRealP1, rRealP4, rRealP3, rRealP2, (Point3D)rRealP1.Clone() }));
                    RegionWrappers.Add(new DoorRegionsWrapper(railAssembly, railRegion, 2));
                }

                // The swing region is the whole leaf rectangle, from the bottom-left through the
                // bottom-right and top-right to the top-left. Draw later turns it into the swing
                // chevron.
                DoorSwingRegions.Add(new Region(new LinearPath(new List<Point3D> { p2, bRPoint1, bRPoint2, p1, (Point3D)p2.Clone() })));

                // Leaf outlines
                LeafOutlines.Add(new LinearPath(new List<Point3D> { p2, bRPoint1, bRPoint2, p1, (Point3D)p2.Clone() }));

                // Get Lite Regions Here
                var OpeningRegionWithoutFrames = GetOpeningRegionMinusCuts(OpeningRegion, RegionWrappers);

                // Glass stops are added only when the leaf carries a glass stop assembly. Lites
                // are built either way, from the opening left once every member region in
                // RegionWrappers is cut away.
                if (doorLeaf.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.GlassStop) != null)
                {
                    AddGlassStops(doorLeaf, OpeningRegionWithoutFrames);
                }

                CreateDoorLites(entrance, OpeningRegionWithoutFrames, metadata);
            }
            catch (Exception ex)
            {
                // Logging here stops member regions added before the failure from being rolled
                // back.
                errorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Represents the number of Accessory OD items we expect for each door type.
        /// </summary>
        /// <param name="type">The accessory type</param>
        public override double GetAccessoryComponentCount(AccessoryType type)
        {
            // The leaf editor's lists: per leaf and per entrance one each; per lite two when a mid
            // rail splits the lite.
            switch (type)
            {
                case AccessoryType.PerDoorLeaf:
                    return 1;
                case AccessoryType.PerDoorLite:
                    // This reads the leaf passed to the constructor, not the entrance given to
                    // DefineMetadata.
                    if (DoorLeaf.HasMidRail)
                    {
                        return 2; // Two for each rail;
                    }

                    return 1;
                case AccessoryType.PerEntrance:
                    return 1;
            }

            // Any accessory type not listed above throws, so callers must only ask for the leaf
            // editor's three lists.
            throw new InvalidOperationException($"Accessory Type \"{type}\" is not supported by door type \"{GetType().Name}\"");
        }

        //------------------------------------------------------------------------------
        private void CreateDoorSwings(List<Region> dLOpenings, IList<Entity> entities)
        {
            // Openings are sorted left to right so the chevrons are added in X order.
            // DefineMetadata puts in one region per call.
            var openings = dLOpenings.OrderBy(r => r.GetMinX()).ToList();

            for (int i = 0; i < openings.Count(); i++)
            {
                var region = openings[i];
                var minY = region.GetMinY();
                var halfHeight = (region.GetMaxY() - region.GetMinY()) / 2;
                var maxY = region.GetMaxY();
                var minX = region.GetMinX();
                var maxX = region.GetMaxX();
                // Left hand puts the chevron's apex at the left edge, mid height. For a region
                // spanning X 0 to 36 and Y 0 to 80, that gives the points (36,0), (0,40) and
                // (36,80). Right hand mirrors this, with the apex at the right edge.
                if (DoorLeaf.Hand is Hand.LH or Hand.Left)
                {
                    var arrowP1 = new Point3D(maxX, minY);
                    var arrowP2 = new Point3D(minX, minY + halfHeight);
                    var arrowP3 = new Point3D(maxX, maxY);

                    var arrow = new LinearPath(new List<Point3D>() { arrowP1, arrowP2, arrowP3 });
                    arrow.LayerName = "WBP_DoorSwing";
                    entities.Add(arrow);
                }
                else
                {
                    var arrowP1 = new Point3D(minX, minY);
                    var arrowP2 = new Point3D(maxX, minY + halfHeight);
                    var arrowP3 = new Point3D(minX, maxY);

                    var arrow = new LinearPath(new List<Point3D>() { arrowP1, arrowP2, arrowP3 });
                    arrow.LayerName = "WBP_DoorSwing";
                    entities.Add(arrow);
                }
            }
        }
    }
}
