namespace FendeVio.Entities
{
    /// <summary>
    /// Represents a horizontal line in the ElevationMetedata
    /// </summary>
    public class MetaHorizontal
    {
        public double Profile { get; set; }
        /// <summary>
        /// X position of the left side of the horizontal from the origin in inches
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// Y position of the bottom of the horizontal from the origin in inches
        /// </summary>
        public double Y { get; set; }
        /// <summary>
        /// the specific sides on which to require a stop on this Horizontal
        /// </summary>
        public SidesOfGlassEnum GlassStopLocations { get; set; }
        /// <summary>
        /// true if a split is present on this Horizontal
        /// </summary>
        public bool HasSplit => this.Split != null;
        /// <summary>
        /// Metadata the encodes a split on this Horizontal";
        /// <para>Only allowed on EntityMetadata.Horizontals</para>
        /// </summary>
        public ElevationCommand Split { get; internal set; }

        public int ComponentType { get; set; }
        public int PanelNumber { get; set; }
        public int EndPanel { get; set; }
        /// <summary>
        /// The checks compare ComponentType with fixed codes, so a horizontal matches at most one
        /// of them.
        /// </summary>
        public bool IsDoorHeader => ComponentType == 87;
        public bool IsTransomHeader => ComponentType == 89;
        public bool IsStandardPanelHeader => ComponentType == 1;
        public bool IsStandardPanelSill => ComponentType == 2;

        /// <summary>
        /// Y position of the top of the horizontal from the origin in inches
        /// </summary>
        public double TopY => Y + Profile;

        /// <summary>
        /// contains and describes a door frame
        /// </summary>
        public DoorFrame DoorFrame { get; set; }
    }
}
