/*
 * One cut record tied to an elevation, holding its position, size, slope, profile and the miter at
 * each of its four corners. The constructors chain, so each of them starts Visibility at -1, and
 * the richer ones then copy the job and elevation ids from an Elevation and add the material and
 * part type. The read-only properties derive the cut length, bottom edge and top-right height from
 * the stored values.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities {
    [ComVisible(true)]
    [Guid("F2A0B738-65AC-4543-86DE-BB033D36A89F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AssemblyCut : IAssemblyCut {
        /// <summary>
        /// Every other constructor chains here, so Visibility is -1 unless a caller sets it later.
        /// </summary>
        public AssemblyCut() {
            Visibility = -1;
        }
        public AssemblyCut(Elevation elevation) : this() {
            JobId = elevation.JobId;
            ElevationId = elevation.Id;
        }
        public AssemblyCut(Elevation elevation, string material, string partType) : this(elevation) {
            Material = material;
            PartType = partType;
        }


        public int JobId { get; set; }
        public int ElevationId { get; set; }
        public string Label { get; set; }
        
        public string Material { get; set; }
        public string PartType { get; set; }
        public bool IsAlternate { get; set; }

        public short HorizontalType { get; set; }
        public int PartId { get; set; }

        public double LeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Slope { get; set; }
        public double LengthX { get; set; }
        public double LengthY { get; set; }
        public double Profile { get; set; }

        public double MiterTopLeft { get; set; }
        public double MiterTopRight { get; set; }
        public double MiterBottomLeft { get; set; }
        public double MiterBottomRight { get; set; }

        public int PanelNumber { get; set; }
        public int RowNumber { get; set; }

        public short Visibility { get; set; }

        /// <summary>
        /// Falls back to the vertical length when LengthX is zero or negative: LengthX 0 with
        /// LengthY 96 gives 96.
        /// </summary>
        public double Length => LengthX > 0 ? LengthX : LengthY;
        /// <summary>
        /// Y grows upward, so the bottom lies LengthY below the top-left corner.
        /// </summary>
        public double Bottom => TopLeftY - LengthY;
        /// <summary>
        /// Slope is a rise per unit of profile width: TopLeftY 100, Slope 0.1 and Profile 2 give
        /// 100.2.
        /// </summary>
        public double TopRightY => TopLeftY + (Slope * Profile);
        
        /// <summary>
        /// MemberwiseClone copies each property's backing field; every property here is a value
        /// type or a string, so the copy and the original share no mutable state.
        /// </summary>
        public AssemblyCut DeepCopy()
        {
            return (AssemblyCut)MemberwiseClone();
        }
    }
}
