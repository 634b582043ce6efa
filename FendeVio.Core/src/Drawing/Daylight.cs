namespace FendeVio.Core.Drawing
{
    /// <summary>
    /// A daylight element class.
    /// </summary>
    public class Daylight
    {
        /// <summary>
        /// Gets or sets the bottom edge.
        /// </summary>
        public double Bottom { get; set; }

        /// <summary>
        /// Gets or sets the top edge.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the left edge.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the right edge.
        /// </summary>
        public double Right { get; set; }

        /// <summary>
        /// Gets or sets the panel number.
        /// </summary>
        public int PanelNumber { get; set; }

        /// <summary>
        /// Gets a height of the daylight element.
        /// </summary>
        public double Height => Top - Bottom;
    }
}
