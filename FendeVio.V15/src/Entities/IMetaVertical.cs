/*
 * COM-visible contract for one vertical member in elevation metadata. It covers position and
 * center, profile and slope, caulk joints and mitering at each end, head and sill interrupt and
 * line text, its window, and flags for door jamb, centerline and alternate. It also offers methods
 * for cut length, top-most Y and left side length.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("5BD5B68E-0318-4B7A-B3EB-1856E7E79BD6")]
    [ComVisible(true)]
    public interface IMetaVertical
    {
        double BottomCaulkJoint { get; set; }

        bool BottomIsMitered { get; set; }

        double CenterX { get; set; }

        string HeadInterrupt { get; set; }

        string HeadLine { get; set; }

        bool IsAlternate { get; set; }

        bool IsCenterline { get; set; }

        bool IsDoorJamb { get; set; }

        double Profile { get; set; }

        string SillInterrupt { get; set; }

        string SillLine { get; set; }

        double Slope { get; set; }

        double TopCaulkJoint { get; set; }

        bool TopIsMitered { get; set; }

        double TopLeftY { get; set; }

        double TopRightY { get; }

        MetaWindow Window { get; set; }

        double X { get; set; }

        double Y { get; set; }

        double CutLength();

        double GetTopMostY();

        double LengthOfLeftSide();
    }
}
