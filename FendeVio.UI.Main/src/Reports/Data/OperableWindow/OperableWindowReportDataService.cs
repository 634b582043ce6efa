/*
 * Turns a flat list of operable window items into report rows, one per distinct description, width
 * and height; each row sums quantities for the whole group and again per elevation.
 */
using System.Linq;
using System.Collections.Generic;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Reports.Data.GlassPerElevation;

namespace FendeVio.Reports.Data.OperableWindow
{
    public class OperableWindowReportDataService : IOperableWindowReportDataService
    {
        /// <summary>
        /// One row per window (description and size) with its total quantity and the quantity on
        /// each elevation.
        /// </summary>
        public IEnumerable<OperableWindowReportRow> GetOperableWindowReportData(List<Models.OperableWindowItem> operableWindowItems)
        {
            var data = new List<OperableWindowReportRow>();
            // Tuple keys compare by value, so items with equal description, width and height share
            // one row; sizes differing by any amount stay separate.
            foreach (var window in operableWindowItems.GroupBy(w => (w.Description, w.Width, w.Height)))
            {
                // Per-elevation entries group on both id and name, so one id seen under two names
                // yields two entries.
                data.Add(new OperableWindowReportRow
                {
                    Description = window.Key.Description,
                    Width = window.Key.Width,
                    Height = window.Key.Height,
                    Quantity = window.Sum(w => w.Quantity),
                    QuantityByElevation = window.GroupBy(w => (w.ElevationId, w.ElevationName))
                        .Select(e => new ElevationOperableWindowItemReportRow { ElevationId = e.Key.ElevationId, ElevationName = e.Key.ElevationName, Quantity = e.Sum(w => w.Quantity) })
                        .ToList(),
                });
            }
            // An empty input list gives an empty result.
            return data;
        }
    }
}
