/*
 * Declares the COM-visible description of a glass product: its colour, type, thickness, supplier,
 * price per square foot, discount quantity, minimum block area and labour code, and whether it is
 * insulated or a favourite.
 */
using System;

namespace FendeVio.Entities
{
    /// <summary>
    /// Glass Product
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("14B10220-5AF8-4F4E-A394-C52C7FDC3B4B")]
    public interface IGlassProduct
    {
        string ColorName { get; set; }
        string Description { get; set; }
        float DiscountQuantity { get; set; }
        int GlassId { get; set; }
        string GlassType { get; set; }
        bool Insulated { get; set; }
        bool IsAFavorite { get; set; }
        short LaborCode { get; set; }
        float MinBlockArea { get; set; }
        /// <summary>
        /// Money is held as decimal, which avoids binary rounding of the price.
        /// </summary>
        decimal PricePerSquareFoot { get; set; }
        string Supplier { get; set; }
        float Thickness { get; set; }

        /// <summary>
        /// Id of the TypeLabel
        /// </summary>
        string TypeLabel { get; set; }
    }

}
