/*
 * Builds an XML sheet from the open job's optimized stock list with LINQ to XML and saves it to a
 * path. It has one FabSheet root, Stock children in stock-list order, and Cut children in each
 * stock's cut order.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Writes the open job's optimized cut list as a fabrication sheet (XML): one Stock element per
    /// optimized stock length, holding its cuts in order. Cuts only, no fabrication operations.
    /// </summary>
    public class RhinoExportService
    {
        private readonly IAppService _appService;

        public RhinoExportService(IAppService appService)
        {
            _appService = appService;
        }

        public void WriteFabSheetToFile(string path)
        {
            // Throws when no job is open, but an empty or missing stock list still produces a
            // sheet with only the Job attribute.
            var job = _appService.Job ?? throw new InvalidOperationException("No job is open.");
            var stockList = _appService.JobDataCache?.StockList ?? new List<StockListItem>();

            // Null strings become empty attributes, so every element carries the same attribute
            // set. An elevation's name is preferred over its id.
            var sheet = new XElement("FabSheet",
                new XAttribute("Job", job.Name ?? string.Empty),
                stockList.Select(stock => new XElement("Stock",
                    new XAttribute("PartNumber", stock.PartNumber ?? string.Empty),
                    new XAttribute("Description", stock.Description ?? string.Empty),
                    new XAttribute("Finish", stock.FinishName ?? string.Empty),
                    new XAttribute("Length", Number(stock.Length)),
                    new XAttribute("StockNumber", stock.StockNumber),
                    stock.Cuts.Select(cut => new XElement("Cut",
                        new XAttribute("PartNumber", cut.PartNumber ?? string.Empty),
                        new XAttribute("Label", cut.Label ?? string.Empty),
                        new XAttribute("Elevation", cut.Elevation?.Name ?? cut.ElevationId ?? string.Empty),
                        new XAttribute("Length", Number(cut.Length)),
                        new XAttribute("Miter1", cut.End1MiterAngleText ?? string.Empty),
                        new XAttribute("Miter2", cut.End2MiterAngleText ?? string.Empty))))));

            new XDocument(new XDeclaration("1.0", "utf-8", null), sheet).Save(path);
        }

        /// <summary>
        /// Formats with invariant culture, up to four decimals and no trailing zeros: 96.5 gives
        /// "96.5", 12.123456 gives "12.1235", 120.0 gives "120".
        /// </summary>
        private static string Number(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);
    }
}
