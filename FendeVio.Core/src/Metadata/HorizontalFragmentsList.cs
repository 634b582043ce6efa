using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// The fragments of a horizontal member (a receptor run) from left to right, and how many
    /// splices were cut into them. The horizontal counterpart of <see cref="VerticalFragmentsList"/>.
    /// </summary>
    public class HorizontalFragmentsList : List<MetaHorizontalFragment>
    {
        public HorizontalFragmentsList()
        {
        }

        public HorizontalFragmentsList(IEnumerable<MetaHorizontalFragment> list) : base(list)
        {
        }

        public int SpliceCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Cuts a gap centred on <paramref name="spliceXPosition"/> out of the first fragment that
        /// strictly contains it; the pieces are appended at the end, replacing the original, and a
        /// marker is added mid-depth of the member. Returns false, changing nothing, when no
        /// fragment contains the position.
        /// </summary>
        public bool Splice(double spliceXPosition, double gap, ElevationMetadata metadata, AssemblyBaseWithProfile spliceContainer,
            HorizontalGenerator.SpliceCommandMarkers spliceCommandMarkers)
        {
            var list = this;

            for (int i = 0; i < list.Count; i++)
            {
                var f = list[i];
                double halfGap = gap / 2.0;

                if (PositionIsInFragment(spliceXPosition, f))
                {
                    double minY = f.Region.GetMinY();
                    double maxY = f.Region.GetMaxY();
                    double t1 = spliceXPosition - halfGap;
                    double t2 = spliceXPosition + halfGap;
                    var gapPoint1 = new Point3D(t1, minY);
                    var gapPoint2 = new Point3D(t2, minY);
                    var gapPoint3 = new Point3D(t2, maxY);
                    var gapPoint4 = new Point3D(t1, maxY);

                    var gapRegion = new Region(new LinearPath(gapPoint1, gapPoint2, gapPoint3, gapPoint4, (Point3D)gapPoint1.Clone()));

                    foreach (var r in Region.Difference(f.Region, gapRegion))
                    {
                        list.Add(new MetaHorizontalFragment(r, f.Direction, f.ParentHorizontal));
                    }

                    list.Remove(f);
                    SpliceCount++;
                    spliceCommandMarkers?.AddIfNotDuplicate(new Point3D(spliceXPosition, minY + (spliceContainer?.Profile ?? (maxY - minY)) / 2));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A line from the splice point on a fragment's bottom edge, running one profile depth
        /// along the normal to the fragment direction; null when no fragment crosses the splice X.
        /// </summary>
        public Line GetSpliceCenterLine(double spliceX, double frameHeight, double profile)
        {
            foreach (var fragment in this)
            {
                var fragmentCenter = new LinearPath(new[] { fragment.LeftPoints.Last(), fragment.RightPoints.Last() });
                var splitterPath = new LinearPath(new[] { new Point3D(spliceX, 0), new Point3D(spliceX, frameHeight) });
                Point3D iPoint = fragmentCenter.IntersectWith(splitterPath)?.FirstOrDefault();
                if (iPoint != null)
                {
                    Vector3D direction = new Vector3D(fragment.Direction.Y, -fragment.Direction.X);
                    Point3D end = (Point3D)iPoint.Clone();
                    GeneratorHelpers.TransformPointOnAngleAxis(direction.Angle, -profile, end);
                    return new Line(iPoint, end);
                }
            }
            return null;
        }

        // Strict comparisons: a position exactly on a fragment's left or right edge does not
        // count as inside it.
        private static bool PositionIsInFragment(double spliceXPosition, MetaHorizontalFragment f)
        {
            return f.Region.GetMinX() < spliceXPosition && f.Region.GetMaxX() > spliceXPosition;
        }
    }
}
