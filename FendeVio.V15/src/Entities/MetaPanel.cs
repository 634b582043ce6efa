using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities {
    /// <summary>
    /// This class is used as the serialized representation of a Panel and it's controling lines
    /// </summary>
    [ComVisible(true)]
    [Guid("539E8330-A911-4C38-BB23-6817C45D0C82")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MetaPanel : IMetaPanel {
        /// <summary>
        /// Every list is created here and the list properties are get-only, so they are never null.
        /// </summary>
        public MetaPanel() {
            Horizontals = new HorizontalList();
            GlassHorizontals = new HorizontalList();
            Splits = new List<MetaSplit>();
            Windows = new List<MetaWindow>();
            Openings = new List<Metadata.MetaOpening>();
        }
        /// <summary>
        /// Takes floats for COM callers, which are widened to double. Any nonzero FixedWidthA,
        /// including negative ones, marks the panel as fixed width.
        /// </summary>
        public void Init(float XPosA, float YPosA, float WidthA, float TopLeftYA, float SlopeA, float FixedWidthA) {
            X = XPosA;
            Y = YPosA;
            Width = WidthA;
            TopLeftY = TopLeftYA;
            Slope = SlopeA;
            if (FixedWidthA == 0) {
                IsFixedWidth = false;
            }
            else {
                IsFixedWidth = true;
            }
        }

        /// <summary>
        /// the panel number starting from 1
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// the Left side of this panel off the Origin
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// the Bottom of this panel off of the Origin
        /// </summary>
        public double Y { get; set; }
        /// <summary>
        /// the Upper left point of this panel off of the Origin
        /// </summary>
        public double TopLeftY { get; set; }
        /// <summary>
        /// width of this panel
        /// </summary>
        public double Width { get; set; }
        /// <summary>
        /// True if this panel is fixed width
        /// </summary>
        public bool IsFixedWidth { get; set; }
        /// <summary>
        /// if we have a slanted panel, this is where we store that
        /// </summary>
        public double Slope { get; set; }
        /// <summary>
        /// Y position of the bottom caulk joint from the wall cutoff in inches
        /// </summary>
        public double BottomCaulkJoint { get; set; }
        /// <summary>
        /// Y position of the top caulk joint from the wall cutoff in inches
        /// </summary>
        public double TopCaulkJoint { get; set; }
        /// <summary>
        /// if this panel controls a door, that is defined with this property
        /// </summary>
        public DoorFrame DoorFrame { get; set; }
        /// <summary>
        /// all the horizontals on this panel
        /// </summary>
        public HorizontalList Horizontals { get; }
        /// <summary>
        /// contains all of the glass horizontals for this panel
        /// </summary>
        public HorizontalList GlassHorizontals { get; }
        /// <summary>
        /// all the horizontal splits on this panel
        /// </summary>
        [ComVisible(false)]
        public List<MetaSplit> Splits { get; }

        /// <summary>
        /// Maps back to the Init convention: -1 means fixed width and 0 means not fixed. Init
        /// treats both -1 and any other nonzero value as fixed.
        /// </summary>
        public float FixedWidthAsSingle => IsFixedWidth ? -1 : 0;
        public bool HasDoorFrame => DoorFrame != null;
        /// <summary>
        /// True only when the panel bottom sits above the bottom caulk joint, which is the case
        /// whenever Bulkhead is positive.
        /// </summary>
        public bool HasBulkhead => Y > BottomCaulkJoint;
        /// <summary>
        /// A sub-frame door also counts its head profile. For example, a height of 84 with a head
        /// profile of 2 gives 86, and a panel without a door frame gives 0.
        /// </summary>
        public double DoorHeight => HasDoorFrame ? DoorFrame.IsSubFrame ? DoorFrame.Height + DoorFrame.HeadProfile : DoorFrame.Height : 0;
        public double DoorHeaderProfile => HasDoorFrame ? DoorFrame.HeadProfile : 0;

        /// <summary>
        /// all the windows on this panel
        /// </summary>
        [ComVisible(false)]
        public List<MetaWindow> Windows { get; }
        /// <summary>
        /// all the openings on this panel
        /// </summary>
        [ComVisible(false)]
        public List<Metadata.MetaOpening> Openings { get; }

        /// <summary>
        /// With Slope 0.5, Width 10 and TopLeftY 100, this returns 105. A negative slope returns
        /// TopLeftY, because the left corner is then the higher one.
        /// </summary>
        public double GetTopMostY() {
            if (Slope > 0) {
                return TopLeftY + (Slope * Width);
            }
            else {
                return TopLeftY;
            }
        }
        /// <summary>
        /// Unlike GetTopMostY, this applies the slope even when it is negative, so it can fall
        /// below TopLeftY.
        /// </summary>
        public double TopRightY => TopLeftY + (Slope * Width);
        /// <summary>
        /// Bulkhead height. For example, Y = 12 with BottomCaulkJoint = 2 gives 10.
        /// </summary>
        public double Bulkhead => Y - BottomCaulkJoint;
        public double RightX => X + Width;
    }
}
