/*
 * Groups the horizontals that share a row of an elevation, together with that row's pressure plate
 * runs, face cover runs and rake command indexes. A row is seeded with one horizontal and takes
 * its MaxY and IsRaked from it; horizontals added to the list later do not change those values.
 * UpdateRowOutlineFromHorizontals turns the back member fragments of every horizontal into a
 * single outline path. It must be called again after the horizontals or their fragments change.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Metadata.Generators;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;

namespace FendeVio.Core.Metadata
{
    public class MetaHorizontalRow
    {
        public List<MetaHorizontal> Horizontals { get; set; } = new List<MetaHorizontal>();
        public List<PressurePlateRun> PressurePlateRuns { get; set; } = new List<PressurePlateRun>();
        public List<FaceCoverRun> FaceCoverRuns { get; set; } = new List<FaceCoverRun>();

        public List<int> RakeCommandIndexes { get; set; } = new List<int>();

        public MetaHorizontalRow(MetaHorizontal horizontal, List<int> rakeCommandIndexes = null)
        {
            this.MaxY = horizontal.MaxY;
            Horizontals.Add(horizontal);
            IsRaked = horizontal.IsRaked;

            if (rakeCommandIndexes != null)
            {
                // ToList copies the indexes, so later changes to the caller's list do not reach
                // this row.
                RakeCommandIndexes = rakeCommandIndexes.ToList();
            }
        }

        public double MaxY { get; set; }

        public LinearPath RowOutline { get; set; }

        public bool IsRaked { get; set; }
        public int RowIndex { get; set; }

        /// <summary>
        /// Whether this is a row of intermediate horizontals: it holds neither the sill nor the head
        /// and no door header.
        /// </summary>
        public bool IsIntermediateNonDoorHeadHorizontal => Horizontals.Count > 0
            && Horizontals.All(h => !h.IsDoorHeader && h.Assembly?.Type is not (FendeVio.Models.Assemblies.AssemblyType.Sill or FendeVio.Models.Assemblies.AssemblyType.Head));

        public void UpdateRowOutlineFromHorizontals()
        {
            var topPoints = new List<Point3D>();
            var bottomPoints = new List<Point3D>();
            foreach (var horizontal in Horizontals)
            {
                foreach (var fragment in horizontal.BackMemberFragments)
                {
                    // The first point of each chain is its top and the last its bottom, so each
                    // fragment adds two points to the top edge and two to the bottom, in
                    // horizontal order and then fragment order.
                    topPoints.Add(fragment.LeftPoints.First());
                    bottomPoints.Add(fragment.LeftPoints.Last());
                    topPoints.Add(fragment.RightPoints.First());
                    bottomPoints.Add(fragment.RightPoints.Last());
                }
            }

            // Both edges are simplified by the helper before the region is built from them.
            GeneratorHelpers.RemoveIntermediatePointsWithSameVector(topPoints);
            GeneratorHelpers.RemoveIntermediatePointsWithSameVector(bottomPoints);

            // The outline of the region built from the two edges replaces any earlier RowOutline.
            var r = RegionExtensions.CreateRegionFromTopBottomPoints(new Region(), topPoints, bottomPoints);
            RowOutline = new LinearPath(r.GetOutline());
        }
    }
}
