/*
 * Holds the pieces of a vertical member and cuts a horizontal gap through the piece that spans a
 * given Y. Splice subtracts a gap rectangle the width of the member's profile from that piece. It
 * appends the resulting pieces, removes the original and counts the splice.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace FendeVio.Core.Metadata
{
    public class VerticalFragmentsList : List<MetaVerticalFragment>
    {
        public VerticalFragmentsList()
        {
        }

        public VerticalFragmentsList(IEnumerable<MetaVerticalFragment> list) : base(list)
        {
        }

        public int SpliceCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the first matching fragment is cut, and the method returns right away. For example,
        /// position 1000 with gap 10 removes the band from 995 to 1005.
        /// </summary>
        public bool Splice(double spliceYPosition, double gap, MetaVertical vertical, ElevationMetadata metadata)
        {
            var list = this;

            for (int i = 0; i < list.Count; i++)
            {
                var f = list[i];
                double halfGap = gap / 2.0;

                if (PositionIsInFragment(spliceYPosition, f))
                {
                    double t1 = spliceYPosition - halfGap;
                    double t2 = spliceYPosition + halfGap;
                    double x = vertical.X;
                    var gapPoint1 = new Point3D(x, t1);
                    var gapPoint2 = new Point3D(x + vertical.Profile, t1);
                    var gapPoint3 = new Point3D(x + vertical.Profile, t2);
                    var gapPoint4 = new Point3D(x, t2);

                    var gapRegion = new Region(new LinearPath(gapPoint1, gapPoint2, gapPoint3, gapPoint4, gapPoint1));

                    foreach (var r in Region.Difference(f.Region, gapRegion))
                    {
                        list.Add(new MetaVerticalFragment(r));
                    }

                    // And remove the original fragment
                    list.Remove(f);
                    // Counts successful splices over the list's lifetime; nothing resets it.
                    SpliceCount++;
                    return true;
                }
            }
            return false;
        }

        private static bool PositionIsInFragment(double spliceYPosition, MetaVerticalFragment f)
        {
            // A fragment matches only when all its top points lie above the position and some
            // bottom point lies below it, so a position exactly on an edge does not match.
            return f.TopPoints.All(p => p.Y > spliceYPosition) && f.BottomPoints.Any(p => p.Y < spliceYPosition);
        }
    }
}
