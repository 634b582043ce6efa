/*
 * One cut on a job's elevation: the part and component it comes from, its position, slope,
 * horizontal and vertical lengths, profile, panel and edit stamps.
 */
using System;

namespace FendeVio.Entities
{
    public class JobCut
    {
        public int JobID { get; set; }
        public int ElevationId { get; set; }
        public string Label { get; set; }
        public string Material { get; set; }
        public string PartType { get; set; }
        public bool IsAlternate { get; set; }
        public int PartID { get; set; }
        public int ComponentId { get; set; }
        public int ItemIndex { get; set; }
        public double LeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Slope { get; set; }
        public double LengthX { get; set; }
        public double LengthY { get; set; }
        public double Profile { get; set; }
        public int PanelNumber { get; set; }
        public int Visibility { get; set; }
        public int ElevationQuantity { get; set; }
        public DateTime EditDate { get; set; }
        public DateTime EditTime { get; set; }

        public double Length
        {
            get
            {
                // Uses LengthX when positive and falls back to LengthY otherwise, so LengthX 0
                // with LengthY 84 gives 84.
                return this.LengthX > 0 ? this.LengthX : this.LengthY;
            }
        }
    }
}
