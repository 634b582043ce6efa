using devDept.Eyeshot.Entities;
using System;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// Slope of a rake across panels, from a start point to an end point, with the top edge kept
    /// apart in the Top fields.
    /// </summary>
    public class MetaRake
    {
        /// <summary>
        /// The index ties this rake to its rake command and is set only here.
        /// </summary>
        public MetaRake(int index)
        {
            RakeCommandIndex = index;
        }
        public RakeType RakeType { get; set; }
        public int StartPanel { get; set; }
        public double StartX { get; set; }
        public double StartYValue { get; set; }
        public int EndPanel { get; set; }
        public double EndX { get; set; }
        public double EndYValue { get; set; }

        public double TopStartX { get; set; }
        public double TopStartY { get; set; }
        public double TopEndX { get; set; }
        public double TopEndY { get; set; }


        public Region Region { get; set; }

        //when the rake point is at the top of the entrance panel special rules apply.
        public bool IsTopRake { get; set; }
        //this index is shared across elevation types
        public int RakeCommandIndex { get; set; }


        public string Id { get; set; }
    }
}
