/*
 * Describes one horizontal framing member of an elevation: where it lies, which panels it spans,
 * its flags, and the back member fragments that form its shape. The profile depth is always read
 * from the assigned assembly, so that assembly must stay set. To place a splice,
 * PositionIsInHorizontal first checks an X against the bounds of BackMemberRun's region.
 * GetSpliceCenterLine then intersects a vertical line at that X with each unspliced fragment and
 * builds a line across the member. The neighbouring verticals are looked up by panel number in the
 * elevation metadata that the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Newtonsoft.Json;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Assemblies;
using Line = devDept.Eyeshot.Entities.Line;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;

namespace FendeVio.Core.Metadata
{

    public class MetaHorizontal
    {
        /// <summary>
        /// !!!Do not set this directly!!! Only set from GeneratorHelpers.IsHorizontalTopOrBottomEdgeOfDoorLeaf()
        /// </summary>
        [JsonIgnore]
        public bool SerializeHorizontalGroupId { get; set; } = true;


        /// <summary>
        /// BackMemberFragments are read by MetaHorizontalRow to build the row outline, while the
        /// unspliced list is the one GetSpliceCenterLine intersects with a splice X.
        /// </summary>
        public List<MetaHorizontalFragment> BackMemberFragments { get; set; } = new List<MetaHorizontalFragment>();
        public List<MetaHorizontalFragment> BackMemberFragmentsUnspliced { get; set; } = new List<MetaHorizontalFragment>();
        public List<MetaHorizontalFragment> BackMemberRevealedFragments { get; set; } = new List<MetaHorizontalFragment>();

        public MetaHorizontal(AssemblyBaseWithProfile assembly)
        {
            Assembly = assembly;
        }

        public string ParentCommandId { get; set; }
        public int StartPanelNumber { get; set; }

        public AssemblyBaseWithProfile Assembly { get; set; }

        /// <summary>
        /// Reads through to the assembly, so it throws if Assembly is null.
        /// </summary>
        public double Profile
        {
            get { return Assembly.Profile; }
        }

        public double X { get; set; }

        /// <summary>
        /// Originally Horizontal.Y Property
        /// </summary>
        public double Y { get; set; }
        public double MaxY { get; set; }
        public double Length { get; set; }
        public MetaPanel StartPanel { get; set; }
        public MetaPanel EndPanel { get; set; }
        public int Number { get; set; }

        public int RowNumber { get; set; }

        /// <summary>
        /// Originally IsDoorHeaderTransom
        /// </summary>
        public bool IsDoorHeader { get; set; }
        public MetaEntrance Entrance { get; set; }

        /// <summary>
        /// Originally IsExcluded
        /// </summary>
        public bool IsExcluded { get; set; }

        /// <summary>
        /// Determines if an intermediate horizontal is alternated for an entrance that is between two bands.
        /// This determines the caliper above a glass lite.
        /// </summary>
        public bool IsAlternated { get; set; }

        public bool IsTransomHeader { get; set; }

        //originally AltId
        private string _horizontalGroupId;
        public string HorizontalGroupId { get => _horizontalGroupId; set => _horizontalGroupId = value; }
        /// <summary>
        /// SerializeHorizontalGroupId is itself excluded from JSON; Newtonsoft calls this method by
        /// naming convention, so setting that flag false drops HorizontalGroupId from the
        /// serialized output.
        /// </summary>
        public bool ShouldSerializeHorizontalGroupId() { return SerializeHorizontalGroupId; }

        public bool HasMerge { get; set; }

        public bool FragmentsAreConcealed { get; set; }

        public MullionRun BackMemberRun { get; set; }

        public bool IsRaked { get; set; }

        /// <summary>
        /// Vertical n is matched to the right edge of panel n: a horizontal over panels 2 to 3
        /// finds vertical 1 on the left and vertical 3 on the right. Both return null when no
        /// vertical has that number, and StartPanel or EndPanel must be set.
        /// </summary>
        public MetaVertical GetLeftVertical(ElevationMetadata metaData) => metaData.Verticals.FirstOrDefault(v => v.VerticalNumber == this.StartPanel.Number - 1);
        public MetaVertical GetRightVertical(ElevationMetadata metaData) => metaData.Verticals.FirstOrDefault(v => v.VerticalNumber == this.EndPanel.Number);

        public Line GetSpliceCenterLine(double spliceX, double frameHeight)
        {
            // Throws InvalidOperationException before any intersection is tried if BackMemberRun
            // or its region is missing.
            if (PositionIsInHorizontal(spliceX))
            {
                //for a Header with alternating depth, get the Backmember fragments from BackMember Run Region to use to determine the center line
                MetaHorizontal horizontal = this;
                foreach (var fragment in horizontal.BackMemberFragmentsUnspliced)
                {
                    // Joins the last left and last right points; for a fragment built from a
                    // region these are the lowest point of each side, because those lists are
                    // sorted by descending Y.
                    var fragmentCenter = new LinearPath(new[] { fragment.LeftPoints.Last(), fragment.RightPoints.Last() });
                    // A vertical segment at the splice X from Y 0 up to the frame height, so only
                    // crossings inside that height are found.
                    var splitterPath = new LinearPath(new[] {new Point3D(spliceX, 0), new Point3D(spliceX, frameHeight)});
                    Point3D[] iPoints = fragmentCenter.IntersectWith(splitterPath);
                    if (iPoints != null)
                    {
                        Point3D iPoint = iPoints.FirstOrDefault();
                        if (iPoint != null)
                        {
                            // Rotates the fragment direction a quarter turn clockwise: a fragment
                            // running along (1, 0) gives (0, -1).
                            Vector3D direction = new Vector3D(fragment.Direction.Y, -fragment.Direction.X);
                            Point3D end = (Point3D)iPoint.Clone();
                            // The copy is moved rather than the intersection point, so the line
                            // still starts on the fragment; the offset uses the negated profile
                            // and the perpendicular's angle.
                            GeneratorHelpers.TransformPointOnAngleAxis(direction.Angle, -Assembly.Profile, end);
                            return new Line(iPoint, end);
                        }
                    }
                }
            }
            // Null when the X lies outside the run or when no unspliced fragment crosses the
            // vertical segment.
            return null;
        }

        public bool PositionIsInHorizontal(double spliceXPosition)
        {
            if (BackMemberRun?.Region == null)
            {
                throw new InvalidOperationException($"BackMemberRun is not set.");
            }
            var minX = BackMemberRun.Region.GetMinX();
            var maxX = BackMemberRun.Region.GetMaxX();
            // Both bounds are inclusive: with a run region spanning X 10 to 50, a splice at 50 is
            // inside and one at 50.001 is not.
            return ((spliceXPosition <= maxX) && (spliceXPosition >= minX));
        }
    }
}
