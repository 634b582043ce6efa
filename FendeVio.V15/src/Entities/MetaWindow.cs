/*
 * Describes a window by its vertical extent, panel span, bounding horizontals, an optional split
 * and an optional door frame.
 */
using System;
namespace FendeVio.Entities {
    public class MetaWindow {

        public double Y { get; set; }
        public double TopY { get; set; }
        public int Panel { get; set; }
        public int EndPanel { get; set; }
        public MetaHorizontal TopHorizontal { get; set; }
        public MetaHorizontal BottomHorizontal { get; set; }
        public bool HasNoGlassAboveIt { get; set; }
        public bool IsTransom { get; set; }
        /// <summary>
        /// Both profile properties read through the bounding horizontal, so they throw
        /// NullReferenceException when that horizontal is unset.
        /// </summary>
        public double HeaderProfile => TopHorizontal.Profile;
        public double SillProfile => BottomHorizontal.Profile;
        public int Index { get; set; }
        public DoorFrame DoorFrame { get; set; }
        public MetaSplit Split { get; set; }
        public bool ContainsSplit => Split != null;
    }
}
