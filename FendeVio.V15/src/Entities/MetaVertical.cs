using System;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("3D4CC6B6-779A-4F21-B740-EDF211502002")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MetaVertical : IMetaVertical
    {
        public double Profile { get; set; }
        public bool IsAlternate { get; set; }
        public bool IsCenterline { get; set; }
        public bool IsDoorJamb { get; set; }

        /// <summary>
        /// Horizontal location off the origin
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// The setter keeps Profile fixed and moves X. For example, Profile 2 with CenterX 50 sets
        /// X to 49.
        /// </summary>
        public double CenterX { get => X + Profile / 2; set => X = value - Profile / 2; }

        /// <summary>
        /// Height off the origin for the lower left
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Height off the origin for the upper left
        /// </summary>
        public double TopLeftY { get; set; }

        /// <summary>
        /// Amount the right of the vertical should go up or down from the top left
        /// </summary>
        public double Slope { get; set; }

        public string HeadInterrupt { get; set; }

        public string SillInterrupt { get; set; }

        public string HeadLine { get; set; }

        public string SillLine { get; set; }

        public bool BottomIsMitered { get; set; }
        public bool TopIsMitered { get; set; }
        /// <summary>
        /// Input amount showing the distance from the bottom opening to the bottom of the profile
        /// </summary>
        public double BottomCaulkJoint { get; set; }
        public double TopCaulkJoint { get; set; }

        public MetaWindow Window { get; set; }

        /// <summary>
        /// Ignores the slope. Only the left edge is measured.
        /// </summary>
        public double LengthOfLeftSide() {
            return TopLeftY - Y;
        }
        /// <summary>
        /// A rising top adds the right side's rise: TopLeftY 100, Y 0, Profile 2 and Slope 0.5 give
        /// 101. A falling top cuts at the left length.
        /// </summary>
        public double CutLength() {
            if (Slope < 0) {
                return TopLeftY - Y;
            }
            else {
                return ((TopLeftY - Y) + (Profile * Slope));
            }
        }
        /// <summary>
        /// Profile is the width of the vertical here, so the slope is applied across the profile
        /// and not across a panel width.
        /// </summary>
        public double GetTopMostY() {
            if (Slope <= 0) {
                return TopLeftY;
            }
            else {
                return TopLeftY + Slope * Profile;
            }
        }
        public double TopRightY => TopLeftY + Slope * Profile;
    }
}
