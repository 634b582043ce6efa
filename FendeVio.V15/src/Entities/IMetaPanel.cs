/*
 * COM-visible contract for one panel in elevation metadata. It covers position, width, slope and
 * caulk joints, door frame and bulkhead values, and the panel's horizontals, glass horizontals,
 * openings, splits and windows. Several values, such as RightX, TopRightY and DoorHeight, have no
 * setter.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities.Metadata;

namespace FendeVio.Entities
{
    [Guid("E427DFA8-C627-480A-B6FB-25D49F986349")]
    [ComVisible(true)]
    public interface IMetaPanel
    {
        double BottomCaulkJoint { get; set; }

        double Bulkhead { get; }

        DoorFrame DoorFrame { get; set; }

        double DoorHeaderProfile { get; }

        double DoorHeight { get; }

        float FixedWidthAsSingle { get; }

        HorizontalList GlassHorizontals { get; }

        bool HasBulkhead { get; }

        bool HasDoorFrame { get; }

        HorizontalList Horizontals { get; }

        bool IsFixedWidth { get; set; }

        int Number { get; set; }

        List<MetaOpening> Openings { get; }

        double RightX { get; }

        double Slope { get; set; }

        List<MetaSplit> Splits { get; }

        double TopCaulkJoint { get; set; }

        double TopLeftY { get; set; }

        double TopRightY { get; }

        double Width { get; set; }

        List<MetaWindow> Windows { get; }

        double X { get; set; }

        double Y { get; set; }

        double GetTopMostY();

        /// <summary>
        /// Init takes floats while the matching properties are doubles, so values set through it
        /// carry only single precision.
        /// </summary>
        void Init(float XPosA, float YPosA, float WidthA, float TopLeftYA, float SlopeA, float FixedWidthA);
    }
}
