/*
 * Computes totals over a list of lites for the final glass report, weighting each lite by its
 * elevation quantity.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalGlass
{
    [ComVisible(true)]
    [Guid("b043c8c1-b1ba-43f4-b06f-3018d5ae1497")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FinalGlassReportService : IFinalGlassReportService
    {
        private readonly ILiteService liteService;

        public FinalGlassReportService (ILiteService liteService)
        {
            this.liteService = liteService;
        }

        /// <summary>
        /// Sums price per lite times elevation quantity; for example, 10.00 × 3 + 5.00 × 2 = 40.00,
        /// and an empty list gives 0. The result is marshalled to COM as Currency.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Currency)]
        public decimal CalculateGlassTotal(LiteList lites)
        {
            var total = lites.Sum(l => l.PricePerLite * l.ElevationQuantity);
            
            return total;
        }

        /// <summary>
        /// Sums block area times elevation quantity; for example, 2.5 × 4 + 1.0 × 2 = 12.0, and an
        /// empty list gives 0.
        /// </summary>
        public double CalculateAreaOfGlass(LiteList lites)
        {
            var res = lites.Sum(l => l.BlockArea * l.ElevationQuantity);
            return res;
        }
        /// <summary>
        /// Groups lites by label, description, supplier, width and height, and sums each group's
        /// elevation quantity. Block and price values come from the group's first lite, and the
        /// groups are ordered by block area. The foreach is what runs this deferred query.
        /// </summary>
        public void DebugLites(LiteList lites)
        {
            var res = lites
                .GroupBy(l => new { Label = l.UserDefinedType, l.Description, l.Supplier, l.Width, l.Height })
                .Select(g =>
                {
                    var refLite = g.First();
                    return new
                    {
                        g.Key.Description,
                        refLite.Supplier,
                        g.Key.Width,
                        g.Key.Height,
                        ElevationQty = g.Sum(i => i.ElevationQuantity),
                        Label = g.Key.Label,
                        BlockHeight = refLite.BlockHeight,
                        BlockWidth = refLite.BlockWidth,
                        BlockArea = refLite.BlockArea,
                        MinBlockArea = refLite.MinBlockArea,
                        ElevationQuantity = refLite.ElevationQuantity,
                        PricePerSquareFoot = refLite.PricePerSquareFoot
                    };
                }).OrderBy(i => i.BlockArea);
            foreach (var item in res)
            {
            }
        }
    }
}
