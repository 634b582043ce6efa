using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents various elevation settings.
    /// </summary>
    public class ElevationSettings
    {

        /// <summary>
        /// Defaults apply to new elevations and to settings objects a deserializer builds before
        /// filling in stored values.
        /// </summary>
        public ElevationSettings()
        {
            // Sixteenth-inch precision is the default; the other value allowed is
            // FendeVioConstants.PRECISION_THIRTYSECOND (-5).
            Precision = FendeVioConstants.PRECISION_SIXTEENTH;
            RoundLastPanel = true;
            HorizontalStopsRunFullLength = true;
        }


        /// <summary>
        /// Gets short value where -4 = 16th (sixteenth-inch precision) and -5 = 32nd (thirty-second-inch precision)
        /// </summary>
        public short Precision
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to true in the constructor.
        /// </summary>
        public bool RoundLastPanel
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to true in the constructor.
        /// </summary>
        public bool HorizontalStopsRunFullLength
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets value indicating the default amount to add to the arch measurement when cutting the arch.
        /// </summary>
        public double AddToArchLength
        {
            get;
            set;
        }


        /// <summary>
        /// No default is set, so it starts at 0.
        /// </summary>
        public double AddToStockLength
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Represents the form's position on the screen.
    /// </summary>
    [Guid("BF3A305E-F333-4EAA-A180-AC733D193695")]
    public class FormPosition
    {
        /// <summary>
        /// Get distance of top of form from the top of the screen.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets distance of left of the form from the left of the screen.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets width of the form.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets height of the form.
        /// </summary>
        public double Height { get; set; }


        /// <summary>
        /// Gets a value indicating whether or not the form is open in fullscreen mode.
        /// </summary>
        public bool FullScreen { get; set; }

    }
}
