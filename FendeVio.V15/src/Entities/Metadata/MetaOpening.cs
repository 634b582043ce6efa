/*
 * Describes a rectangular opening by its top-left and bottom-right corners, along with stop
 * profiles on each side, daylight adjustments, panel, row and split numbers, and glass stop and
 * adapter sides. The daylight properties shrink the corner box inward by each side's stop profile.
 */
using FendeVio.Entities.Metadata;

namespace FendeVio.Entities.Metadata {
    public class MetaOpening
	{
        /// <summary>
        /// Both corners start as new points so the size and daylight properties work before any
        /// corner is assigned.
        /// </summary>
        public Point2D TopLeft { get; set; } = new Point2D();
        public Point2D BottomRight { get; set; } = new Point2D();
        public double Slope { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Y grows upward, so height is the top Y minus the bottom Y; a corner pair given the other
        /// way round yields negative sizes.
        /// </summary>
        public double Width => BottomRight.X - TopLeft.X;
        public double Height => TopLeft.Y - BottomRight.Y;

		public double AddToDaylightLeft { get; set; }
        public double AddToDaylightTop { get; set; }
        public double AddToDaylightRight { get; set; }
        public double AddToDaylightBottom { get; set; }

        public double StopProfileLeft { get; set; }
        public double StopProfileTop { get; set; }
        public double StopProfileRight { get; set; }
        public double StopProfileBottom { get; set; }

        public bool IsTransomOpening { get; set; }

        public DoorFrame DoorFrame { get; set; }

        /// <summary>
        /// The stop profiles are subtracted from each edge: top 100 and bottom 10 with stops of 1
        /// give daylight from 11 to 99, a height of 88. The AddToDaylight values are not used in
        /// any of these.
        /// </summary>
        public double DaylightTop => TopLeft.Y - StopProfileTop;
        public double DaylightBottom => BottomRight.Y + StopProfileBottom;
        public double DaylightLeft => TopLeft.X + StopProfileLeft;
        public double DaylightRight => BottomRight.X - StopProfileRight;
        public double DaylightHeight => DaylightTop - DaylightBottom;
        public double DaylightWidth => DaylightRight - DaylightLeft;

        public MetaHorizontal TopHorizontal { get; set; }
        public MetaHorizontal BottomHorizontal { get; set; }
        public int PanelNumber { get; set; }
        public int EndPanelNumber { get; set; }
        public int RowNumber { get; set; }
        public int SplitNumber { get; set; }
        public SidesOfGlassEnum GlassStopLocations { get; set; }
        public SidesOfGlassEnum GlassAdapterLocations { get; set; }
	}
}
