/*
 * Holds the data for one glass lite of an elevation: its bounding members, glass bites, position
 * and size, product and accessories, and the regions that describe its shape. Assigning LiteRegion
 * fills the derived values by caching the region's top and bottom points, area and perimeter.
 * Those values stay in step with the region only while it is set through that property. The
 * bounding horizontal and vertical references, the daylight opening values, Key, the per-lite
 * accessories and the glazing gasket are excluded from JSON. GlassSideDimension records one side
 * of a non-rectangular lite as a vector between two points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Newtonsoft.Json;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using Point2D = devDept.Geometry.Point2D;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;

namespace FendeVio.Core.Metadata
{
    public class MetaLite
    {
        private Region _liteRegion;
        public List<Point3D> LitePoints { get; set;} = new List<Point3D>();
        public List<int> PanelNumbers { get; set;} = new List<int>();

        public List<Point3D> TopPoints { get; set; } = new List<Point3D>();
        public List<Point3D> BottomPoints { get; set; } = new List<Point3D>();
        public List<GlassSideDimension> NonRectangularGlassDimensions { get; set; } = new List<GlassSideDimension>();

        /// <summary>
        /// Stops starts as a new MetaStop, so it is not null unless set to null later.
        /// </summary>
        public MetaLite()
        {
            Stops = new MetaStop();
        }

        [JsonIgnore]
        public MetaHorizontal TopHorizontal { get; set; }
        [JsonIgnore]
        public MetaHorizontal BottomHorizontal { get; set; }
        [JsonIgnore]
        public MetaVertical LeftVertical { get; set; }
        [JsonIgnore]
        public MetaVertical RightVertical { get; set; }
        public double LeftGlassBite { get; set; }
        public double RightGlassBite { get; set; }
        public double BottomGlassBite { get; set; }
        public double TopGlassBite { get; set; }

        public GlassProduct GlassProduct { get; set; }


        public string Id { get; set; }
        public string JobId { get; set; }
        public string ElevationId { get; set; }

        public string ProductId { get; set; }

        public double X { get; set; }
        [JsonIgnore]
        public double DayLightOpeningX { get; set; }
        //originally Vertical.VBoundary.Y
        public double Y { get; set; }

        public int RowIndex { get; set; }

        [Obsolete("Used in eternal migration code for Glass Commands. New Glass Command ColumnIndex will be the first panel in PanelNumbers")]
        public int ColumnIndex { get; set; }

        public double Width { get; set; }

        [JsonIgnore]
        public double DayLightOpeningWidth { get; set; }

        // Top min to Bottom max
        public double Height { get; set; }

        /// <summary>
        /// Used during root DoorLeaf elevation preparation to construct the DoorLeaf structure from DaylightOpenings.
        /// </summary>
        public bool IsDoorLeafLite { get; set; }

        /// <summary>
        /// Knowing the DoorLeaf Index allows the elevation hole to be repositioned but maintain
        /// its association with its original DaylightOpening.
        /// </summary>
        public int? DoorLeafLiteIndex { get; set; }

        public bool IsOperableWindow { get; set; }
        public string LocationLabel { get; set; }

        /// <summary>
        /// The key of the glass cut made from this lite (see GlassCut.Key): elevation, first panel,
        /// row and, for a door leaf lite, its index.
        /// </summary>
        [JsonIgnore]
        public string Key => $"{ElevationId}:{PanelNumbers.FirstOrDefault()}:{RowIndex}{(DoorLeafLiteIndex.HasValue ? "." + DoorLeafLiteIndex : "")}";

        [JsonIgnore]
        public AccessoryList PerLiteAccessories { get; set; }
        [JsonIgnore]
        public LinealComponent GlazingGasket { get; internal set; }
        public MetaStop Stops { get; set; }

        #region RegionRelated
        public Region LiteRegion
        {
            get
            {
                return _liteRegion;
            }
            set
            {
                _liteRegion = value;
                // Assigning null stores the null but keeps the earlier cached points, area and
                // perimeter.
                if (_liteRegion != null)
                {
                    (List<Point3D> topPoints, List<Point3D> bottomPoints) = _liteRegion.GetTopBottomPoints();
                    TopPoints = topPoints;
                    BottomPoints = bottomPoints;
                    double area = _liteRegion.GetArea(out _);
                    LiteRegionArea = area;
                    var perimeter = _liteRegion.GetPerimeter();
                    LiteRegionPerimeter = perimeter;
                }
            }
        }
        /// <summary>
        /// Not filled by the LiteRegion setter; only code in this assembly can assign it.
        /// </summary>
        public Region LiteRegionOriginZero { get; internal set; }

        /// <summary>
        /// Written by the LiteRegion setter but also publicly settable, so a direct assignment can
        /// disagree with the region.
        /// </summary>
        public double LiteRegionArea { get; set; }

        public double LiteRegionPerimeter { get; set; }

        public Region DaylightOpeningRegion { get; set; }
    
        public Region DaylightOpeningRegionWithoutStops { get; set; }
        #endregion //RegionRelated

        public bool IsTriangle { get; set; }

        public bool IsNonRectangular { get; set; }

        /// <summary>True when the lite's outline has an arc (an arched head), alone or inside a composite curve.</summary>
        public bool IsArchedGlass =>
            LiteRegion?.ContourList.Any(c => c is Arc || (c is CompositeCurve composite && composite.CurveList.Any(p => p is Arc))) == true;

        /// <summary>The id of the glass command that set this lite's product, if one did.</summary>
        public string GlassCommandId { get; set; }
    }

    public class GlassSideDimension
    {
        /// <summary>
        /// Stores all five values as given; PrevPoint can only be set here.
        /// </summary>
        public GlassSideDimension(Side side, Vector3D vector, Point3D startPoint, Point3D endPoint, Point3D prevPoint)
        {
            Side = side;
            Vector = vector;
            StartPoint = startPoint;
            EndPoint = endPoint;
            PrevPoint = prevPoint;
        }
        public Side Side { get; set; }
        /// <summary>
        /// Recomputed from Vector on each read and rounded through MathEx.RoundToPrecision with
        /// precision 6, so changing Vector changes Length.
        /// </summary>
        public double Length { get { return MathEx.RoundToPrecision(Vector.Length, 6); } }
        public Vector3D Vector { get; set; }
        /// <summary>
        /// Reads through to StartPoint, so StartPoint must be set before this is read.
        /// </summary>
        public double StartPointX { get { return StartPoint.X; } }
        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }
        public Point3D PrevPoint { get; }
    }

}
