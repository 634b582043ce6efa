using System;
using System.Runtime.InteropServices;


namespace FendeVio.Entities
{
    /// <summary>
    /// An object which can be used for both glass and infill types
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D3B839AD-C4A6-4B8C-96FF-66074ACA5F72")]
    public class GlassProduct : IGlassProduct
    {
        #region Methods to satisfy ICOM Interface

        /// <summary>
        /// Glass or infill product exposed to COM only through IGlassProduct, since no class
        /// interface is generated.
        /// </summary>
        public string Description {
            get;
            set;
        }

        public int GlassId {
            get;
            set;
        }

        public string ColorName {
            get;
            set;
        }

        public string GlassType {
            get;
            set;
        }

        public float Thickness {
            get;
            set;
        }

        public bool Insulated {
            get;
            set;
        }

        /// <summary>
        /// The price is a decimal so money keeps exact cents, while the size fields are float.
        /// </summary>
        public decimal PricePerSquareFoot {
            get;
            set;
        }

        public float MinBlockArea {
            get;
            set;
        }

        public float DiscountQuantity {
            get;
            set;
        }

        public short LaborCode {
            get;
            set;
        }

        public string Supplier {
            get;
            set;
        }

        public DateTime? LastModified {
            get;
            set;
        }

        public string TypeLabel {
            get;
            set;
        }

        public bool IsAFavorite {
            get;
            set;
        }

        /// <summary>
        /// Pattern to use on a section depiction of the glass
        /// </summary>
        public HatchPattern? HatchPattern {
            get;
            set;
        }

        /// <summary>
        /// Hex to use when graphically showing glass colors in lites layout
        /// </summary>
        public string FillColor {
            get;
            set;
        }
        #endregion

    }
}
