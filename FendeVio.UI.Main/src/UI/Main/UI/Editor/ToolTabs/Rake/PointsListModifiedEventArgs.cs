/*
 * Carries a list of 3D points together with a nullable top-rake flag and a validity flag; the
 * constructor sets all three, and each stays writable afterwards.
 */
using devDept.Geometry;
using System.Collections.Generic;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Rake
{
    public class PointsListModifiedEventArgs
    {
        public PointsListModifiedEventArgs(List<Point3D> pointList, bool? isTopRake, bool isValidRake)
        {
            PointList = pointList;
            IsTopRake = isTopRake;
            IsValidRake = isValidRake;
        }
        public List<Point3D> PointList { get; set; }
        public bool? IsTopRake { get; set; }
        public bool IsValidRake { get; set; }
    }
}
