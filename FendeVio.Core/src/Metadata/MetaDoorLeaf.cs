/*
 * Builds the 2D geometry of a door leaf inside an entrance: opening regions, glass stop strips,
 * lites and the outlines that get drawn. A subclass supplies DefineMetadata and accessory counts,
 * and the helpers here can be chained. RemoveDeduct returns a shrunken rectangle, and
 * GetOpeningRegionMinusCuts splits a region around the RegionWrappers it is given. AddGlassStops
 * and CreateDoorLites each take the resulting list of openings. The instance carries shared state:
 * AddGlassStops appends to RegionWrappers, CreateDoorLites fills Lites, and
 * GetLinealComponentLength sums Lites. Each helper reads an opening only through its first and
 * last top and bottom points, so it treats every opening as an axis-aligned rectangle.
 */
using DoorLeafComponent = FendeVio.Models.Assemblies.DoorLeafAssembly;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// Base for door-leaf metadata, holding the regions, outlines and lites built for one leaf.
    /// </summary>
    public abstract class MetaDoorLeaf
    {
        /// <summary>
        /// AddGlassStops appends four glass stop strips per opening here, each tagged with its
        /// group's leaf index.
        /// </summary>
        public List<DoorRegionsWrapper> RegionWrappers { get; set; } = new List<DoorRegionsWrapper>();

        /// <summary>
        /// Starts with empty Lites, DoorSwingRegions and LeafOutlines, while OpeningRegion stays
        /// null until set.
        /// </summary>
        public MetaDoorLeaf(DoorLeaf doorLeaf)
        {
            DoorLeaf = doorLeaf;
            this.Lites = new List<MetaLite>();
            this.DoorSwingRegions = new List<Region>();
            this.LeafOutlines = new List<LinearPath>();
        }

        public List<Region> DoorSwingRegions { get; set; }//door swing and leaf outline
        public List<LinearPath> LeafOutlines { get; set; }
        public Region OpeningRegion { get; set; }
        public DoorLeaf DoorLeaf { get; set; }
        public List<MetaLite> Lites { get; set; }

        /// <summary>
        /// Only GlazingGasket (the leaf editor's one lineal component) is answered here, as the sum of lite perimeters, so an empty Lites list
        /// gives 0. Any other type throws unless a subclass overrides this.
        /// </summary>
        public virtual double GetLinealComponentLength(LinealComponentType type)
        {
            if (type == LinealComponentType.GlazingGasket)
                return Lites.Sum(l => l.LiteRegionPerimeter);

            throw new InvalidOperationException($"LinealComponentType \"{type}\" is not supported by door type \"{GetType().Name}\"");
        }

        public abstract void DefineMetadata(Elevation elevation, ElevationMetadata metadata, MetaEntrance entrance, IErrorLogger errorLogger);

        public abstract double GetAccessoryComponentCount(AccessoryType type);

        /// <summary>
        /// Draws the wrappers and outlines of the leaf passed in, not this instance's. Each wrapper
        /// region becomes a new LinearPath, but LeafOutlines entries are added as they are, so
        /// their layer is overwritten on the shared objects.
        /// </summary>
        public virtual void Draw(IList<Entity> entities, MetaDoorLeaf doorLeaf)
        {
            //loop through each region and draw its outline on the WBP_Door layer
            foreach (var rw in doorLeaf.RegionWrappers)
            {
                var pl = new LinearPath(rw.Region.GetOutline());
                pl.LayerName = "WBP_Door";
                // Attaching the assembly lets a picked outline be traced back to its component.
                pl.EntityData = rw.Assembly;//for Picking
                entities.Add(pl);
            }

            foreach (var l in doorLeaf.LeafOutlines)
            {
                l.LayerName = "WBP_Door";
                entities.Add(l);
            }
        }

        //take the openingRegion (daylight region) and subtract any Region previously created
        //in the region wrappers.
        internal List<Region> GetOpeningRegionMinusCuts(Region openingRegion, List<DoorRegionsWrapper> regionWrappers)
        {
            //start with the opening region;
            var result = new List<Region> { openingRegion };

            // The loop reads result.Count on every pass, so pieces appended during the loop are
            // also checked against every wrapper. For example, a 0..100 wide opening cut by a
            // full-height bar at 40..60 gives two pieces: the first replaces the current entry and
            // the second is appended and processed later.
            for (int i = 0; i < result.Count; i++)
            {
                var r = result[i];

                foreach (var rw in regionWrappers)
                {
                    if (Region.Intersection(r, rw.Region).Any())
                    {
                        //Substraction will result in one or more regions
                        var subtractions = Region.Difference(r, rw.Region);

                        for (int j = 0; j < subtractions.Length; j++)
                        {
                            var difference = subtractions[j];

                            if (j == 0)
                            {
                                // Reassigning r makes each later wrapper cut the already reduced
                                // piece rather than the original.
                                r = result[i] = difference;
                            }
                            else
                            {
                                result.Add(difference);
                            }
                        }
                    }
                }
            }

            return result;
        }

        //for some doors, the Daylight opening for openings past DoorLeaf1
        //must have the door type removed from each opening
        internal Region RemoveDeduct(MetaEntrance entrance, Region openingRegion)
        {
            if (entrance.DoorLeaf1 == null)
                throw new Exception("DoorLeaf1 is null");

            // Replaces the opening with an inset rectangle built from DoorLeaf1's deducts. The
            // width loses DoorWidthDeduct in total, half on each side. The height loses
            // DoorHeightDeduct, half at each end, and the botY side also moves in by
            // BottomDoorGap. With left 0, right 1000, botY 0, topY 2100, width deduct 20, height
            // deduct 30 and gap 5, the result spans x 10..990 and y 20..2085. Only the opening's
            // extents are used, so its shape is not kept.
            var (topPoints, bottomPoints) = openingRegion.GetTopBottomPoints();

            double topY = topPoints.First().Y;
            double botY = bottomPoints.First().Y;
            double left = bottomPoints.First().X;
            double right = bottomPoints.Last().X;

            double hdeduct = entrance.DoorLeaf1.DoorHeightDeduct;
            double wdeduct = entrance.DoorLeaf1.DoorWidthDeduct / 2d;
            double gap = entrance.DoorLeaf1.BottomDoorGap;

            var p1 = new Point3D(left + wdeduct, botY + gap + hdeduct / 2d);
            var p2 = new Point3D(left + wdeduct, topY - hdeduct / 2d);
            var p3 = new Point3D(right - wdeduct, topY - hdeduct / 2d);
            var p4 = new Point3D(right - wdeduct, botY + gap + hdeduct / 2d);


            openingRegion = new Region(new LinearPath(p1, p4, p3, p2, p1.Clone() as Point3D));

            return openingRegion;
        }

        /// <summary>
        /// Takes the first GlassStop assembly of the leaf, and its Profile is the strip width.
        /// </summary>
        internal void AddGlassStops(DoorLeaf doorLeaf, List<Region> dLOpenings)
        {
            var glassStopAssembly = doorLeaf.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.GlassStop);

            // Openings sharing both min X and min Y fall into one group and get the same 1-based
            // leafIndex, which increases per group in encounter order.
            var grouped = dLOpenings.GroupBy(r => new { x = r.GetMinX(), y = r.GetMinY() });

            int leafIndex = 0;

            foreach (var group in grouped)
            {
                leafIndex++;

                foreach (var opening in group.OrderBy(r => r.GetMinY()))
                {
                    var (topPoints, bottomPoints) = opening.GetTopBottomPoints();

                    var topY = topPoints.First().Y;
                    var botY = bottomPoints.First().Y;

                    var left = bottomPoints.First().X;
                    var right = bottomPoints.Last().X;

                    // The two vertical strips span the full height between botY and topY at the
                    // left and right edges, Profile wide. For example, with left 0, right 500 and
                    // Profile 20, they cover x 0..20 and 480..500.
                    var topLeft = new Point3D(left, botY); ;
                    var botLeft = new Point3D(left, topY);
                    var botLeftProfile = new Point3D(left + glassStopAssembly.Profile, topY);
                    var topLeftProfile = new Point3D(left + glassStopAssembly.Profile, botY);

                    var outlines = new Region(new LinearPath(topLeft, topLeftProfile, botLeftProfile, botLeft, topLeft.Clone() as Point3D));
                    RegionWrappers.Add(new DoorRegionsWrapper(glassStopAssembly, outlines, leafIndex));

                    var botRight = new Point3D(right - glassStopAssembly.Profile, botY);
                    var botRightProfile = new Point3D(right - glassStopAssembly.Profile, topY);
                    var topRightProfile = new Point3D(right, topY);
                    var topRight = new Point3D(right, botY);

                    outlines = new Region(new LinearPath(botRight, topRight, topRightProfile, botRightProfile, botRight.Clone() as Point3D));
                    RegionWrappers.Add(new DoorRegionsWrapper(glassStopAssembly, outlines, leafIndex));

                    // The two horizontal strips lie along the topY and botY edges, Profile deep,
                    // and run only between the vertical strips (x 20..480 in the example) so the
                    // four strips do not overlap.
                    var topGsLeft = new Point3D(left + glassStopAssembly.Profile, topY - glassStopAssembly.Profile);
                    var topGsRight = new Point3D(right - glassStopAssembly.Profile, topY - glassStopAssembly.Profile);
                    var botGsRight = new Point3D(right - glassStopAssembly.Profile, topY);
                    var botGsLeft = new Point3D(left + glassStopAssembly.Profile, topY);

                    outlines = new Region(new LinearPath(topGsLeft, topGsRight, botGsRight, botGsLeft, topGsLeft.Clone() as Point3D));
                    RegionWrappers.Add(new DoorRegionsWrapper(glassStopAssembly, outlines, leafIndex));

                    var botGsRight2 = new Point3D(right - glassStopAssembly.Profile, botY);
                    var topGsRight2 = new Point3D(right - glassStopAssembly.Profile, botY + glassStopAssembly.Profile);
                    var topGsLeft2 = new Point3D(left + glassStopAssembly.Profile, botY + glassStopAssembly.Profile);
                    var botGsLeft2 = new Point3D(left + glassStopAssembly.Profile, botY);

                    outlines = new Region(new LinearPath(botGsLeft2, botGsRight2, topGsRight2, topGsLeft2, botGsLeft2.Clone() as Point3D));
                    RegionWrappers.Add(new DoorRegionsWrapper(glassStopAssembly, outlines, leafIndex));
                }
            }
        }

        internal void CreateDoorLites(MetaEntrance entrance, List<Region> dLOpenings, ElevationMetadata metadata)
        {
            // Only DoorLeaf1's glass stop and default bite are used, whatever leaf this instance
            // describes.
            if (entrance.DoorLeaf1 == null)
                throw new InvalidOperationException("CreateDoorLites cannot be passed a null DoorLeaf1");

            var doorLeaf = entrance.DoorLeaf1;

            var glassStopAssembly = doorLeaf.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.GlassStop);

            double dGlassBite, gBiteMinus;

            // Without a glass stop, gBiteMinus is negative, so the lite region extends past the
            // opening by the default bite on every side.
            if (glassStopAssembly == null)
            {
                dGlassBite = doorLeaf.DefaultGlassBite;
                gBiteMinus = -dGlassBite;
            }
            else
            {
                // The bite comes from the glass stop. Null falls back to the leaf default, and so
                // does 0 when the default is larger. gBiteMinus is then Profile minus bite: with
                // Profile 20 and bite 12, each lite edge sits 8 inside the opening.
                dGlassBite = glassStopAssembly.GlassBite == 0 && doorLeaf.DefaultGlassBite > glassStopAssembly.GlassBite ? doorLeaf.DefaultGlassBite : glassStopAssembly.GlassBite ?? doorLeaf.DefaultGlassBite;
                gBiteMinus = glassStopAssembly.Profile - dGlassBite;
            }

            for (int i = 0; i < dLOpenings.Count; i++)
            {
                var opening = dLOpenings[i];

                //we assume the openings are all rectangular.
                var (topPoints, bottomPoints) = opening.GetTopBottomPoints();

                double topY = topPoints.First().Y;
                double botY = bottomPoints.First().Y;

                double left = bottomPoints.First().X;
                double right = bottomPoints.Last().X;

                //generate the lites
                //the proper orientation is going clockwise from the top left
                var p1 = new Point3D(left + gBiteMinus, botY + gBiteMinus); //top left 
                var p2 = new Point3D(left + gBiteMinus, topY - gBiteMinus); //bottom left 
                var p3 = new Point3D(right - gBiteMinus, topY - gBiteMinus);    //bottom right
                var p4 = new Point3D(right - gBiteMinus, botY + gBiteMinus);   //top right

                var a = new Region(new LinearPath(p1, p4, p3, p2, p1.Clone() as Point3D));

                // X, Y, Width and Height describe the daylight opening, while LiteRegion is the
                // inset or outset glass outline. DoorLeafLiteIndex is 1-based in list order.
                var lite = new MetaLite
                {
                    X = left,
                    Y = botY,
                    ElevationId = metadata.ElevationId,
                    Width = right - left,
                    Height = topY - botY,
                    LeftGlassBite = dGlassBite,
                    RightGlassBite = dGlassBite,
                    BottomGlassBite = dGlassBite,
                    TopGlassBite = dGlassBite,
                    IsDoorLeafLite = true,
                    DoorLeafLiteIndex = i + 1,
                    PanelNumbers = new List<int> { entrance.Command.StartPanel },
                    LiteRegion = a,
                    DaylightOpeningRegion = opening
                };

                //we need the daylight opening defined for bitmap creation below
                lite.DayLightOpeningX = lite.DaylightOpeningRegion.GetMinX();

                var (_, bottomPointsOpening) = lite.DaylightOpeningRegion.GetTopBottomPoints();

                // Width is measured between the first and last bottom points of the opening.
                lite.DayLightOpeningWidth = bottomPointsOpening.First().DistanceTo(bottomPointsOpening.Last());

                // Each lite goes into both this leaf's Lites, which feeds the gasket length, and
                // the elevation's metadata.
                Lites.Add(lite);
                metadata.Lites.Add(lite);
            }
        }
    }

    /// <summary>
    /// Pairs a region with the door-leaf component it belongs to and the 1-based leaf index it was
    /// grouped under.
    /// </summary>
    public class DoorRegionsWrapper
    {
        public DoorRegionsWrapper(DoorLeafComponent assembly, Region region, int leafNumber)
        {
            Assembly = assembly;
            Region = region;
            LeafIndex = leafNumber;
        }

        public int LeafIndex { get; set; }

        public DoorLeafComponent Assembly { get; set; }
        public Region Region { get; set; }
    }

    /// <summary>
    /// Pairs a region with a general assembly, without a leaf index.
    /// </summary>
    public class SubFrameRegion
    {
        public SubFrameRegion(AssemblyBase assembly, Region region)
        {
            Assembly = assembly;
            Region = region;
        }

        public AssemblyBase Assembly { get; set; }
        public Region Region { get; set; }
    }
}
