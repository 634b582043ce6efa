/*
 * Turns the glass cuts of every elevation in a job into grouped report items, one
 * FinalGlassReportListItem per distinct group key, with Quantity summed over the group.
 * GetFinalGlassListItems works on deep copies whose sizes are rounded first, and groups by
 * product, size and special-shape flag; GetGlassCost prices that list. GetFinalGlassToOrderItems
 * groups the cuts in place by location, elevation code, size and special-shape flag, and adds a
 * location label from FormatLocation. In each group the product, elevation and area come from the
 * first cut.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;

namespace FendeVio.Modules.Reports.Data.FinalGlass
{
    public class FinalGlassService : IFinalGlassService
    {
        private readonly IErrorLogger _errorLogger;
        private readonly ILocalUserSettingsService _userSettingsService;

        public FinalGlassService(IErrorLogger errorLogger, ILocalUserSettingsService userSettingsService)
        {
            _errorLogger = errorLogger;
            _userSettingsService = userSettingsService;
        }

        public IEnumerable<FinalGlassReportListItem> GetFinalGlassListItems(JobDataCache job)
        {
            var fractionString = _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString();
            var isFraction = fractionString == "Fraction";

            var elevations = job.Elevations;
            // Copying the cuts lets the rounding below change only the copies, leaving the cuts
            // stored in the job's elevations untouched.
            List<GlassCut> glassCuts = job.Elevations.Values.
                SelectMany(e => e.GlassCuts).
                Select(gc => gc.DeepCopy()).
                ToList();
            // ToDictionary throws on a duplicate product Id, and the indexer below throws if a cut
            // names a ProductId that is not in this dictionary.
            var glassProducts = job.Model.GlassProducts.ToDictionary(gp => gp.Id);

            foreach (var glassCut in glassCuts)
            {
                // Sizes are rounded before grouping so that cuts whose sizes round to the same
                // value share one group key.
                glassCut.GlassCutDimension.Width = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Width, 6);
                glassCut.GlassCutDimension.Height = MathEx.RoundToPrecision(glassCut.GlassCutDimension.Height, 6);
            }

            // The anonymous-type key compares all four members by value, so each distinct product,
            // width, height and shape flag becomes one item.
            var glassListMeasurements = glassCuts.GroupBy(g => new { g.ProductId, g.GlassCutDimension.Width, g.GlassCutDimension.Height, g.IsSpecialShape });

            var glassTypes = job.Model.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);

            var finalGlassReportListItems = new List<FinalGlassReportListItem>();
            foreach (var glassByMeasurements in glassListMeasurements)
            {
                var product = glassProducts[glassByMeasurements.FirstOrDefault().ProductId];
                string glassTypeName;
                // An unknown glass type leaves glassTypeName null; this method passes an empty
                // string instead.
                glassTypes.TryGetValue(product.GlassTypeId, out glassTypeName);
                var final = new FinalGlassReportListItem(product, glassTypeName ?? string.Empty, elevations[glassByMeasurements.FirstOrDefault().ElevationId]);
                final.Width = glassByMeasurements.Key.Width;
                final.Height = glassByMeasurements.Key.Height;
                final.Quantity = glassByMeasurements.Sum(cut => cut.Quantity);
                // Area is one piece's shape area from the first cut, divided by 144 to give square
                // feet; it is not multiplied by Quantity.
                final.Area = MathEx.RoundTo64th((glassByMeasurements.FirstOrDefault().GlassShapeArea / 144.0));
                final.IsSpecialShape = glassByMeasurements.Key.IsSpecialShape;
                final.Contour = glassByMeasurements.FirstOrDefault().Contour;
                finalGlassReportListItems.Add(final);
            }

            return finalGlassReportListItems;
        }

        public IEnumerable<FinalGlassReportListItem> GetFinalGlassToOrderItems(JobDataCache job, GlassLocationFormat locationFormat)
        {
            var fractionString = _userSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString();
            var isFraction = fractionString == "Fraction";

            var elevations = job.Elevations;
            // Here the cuts are neither copied nor rounded, and ProductId is not part of the key,
            // so the group's first cut supplies the product.
            var glassCuts = job.Elevations.Values.SelectMany(e => e.GlassCuts);
            var glassProducts = job.Model.GlassProducts.ToDictionary(gp => gp.Id);

            var glassListMeasurements = glassCuts.GroupBy(g => new { g.Location, g.ElevationCode, g.GlassCutDimension.Width, g.GlassCutDimension.Height, g.IsSpecialShape });

            var glassTypes = job.Model.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);

            var finalGlassReportListItems = new List<FinalGlassReportListItem>();
            foreach (var glassByMeasurements in glassListMeasurements)
            {
                var product = glassProducts[glassByMeasurements.FirstOrDefault().ProductId];
                string glassTypeName;
                glassTypes.TryGetValue(product.GlassTypeId, out glassTypeName);
                // glassTypeName can reach the item as null here when the glass type is unknown.
                var final = new FinalGlassReportListItem(product, glassTypeName, elevations[glassByMeasurements.FirstOrDefault().ElevationId]);
                final.Width = glassByMeasurements.Key.Width;
                final.Height = glassByMeasurements.Key.Height;
                final.Quantity = glassByMeasurements.Sum(cut => cut.Quantity);
                final.Area = MathEx.RoundTo64th(glassByMeasurements.FirstOrDefault().GlassShapeArea / 144.0); // sq ft.
                final.IsSpecialShape = glassByMeasurements.FirstOrDefault().IsSpecialShape;
                final.LocationCode = FormatLocation(glassByMeasurements.Key.ElevationCode, glassByMeasurements.Key.Location, locationFormat);

                finalGlassReportListItems.Add(final);
            }

            return finalGlassReportListItems;
        }

        /// <summary>
        /// A cut's Location reads "3.1 (Typ, Int., 3'0\" x 7'0\" Opg. Hgt)": its code, then its description in
        /// parentheses. ElevationMarkAndLocation gives "402A(3.1): Typ, Int., ..."; ElevationMarkOnly gives "402A-3.1".
        /// </summary>
        internal static string FormatLocation(string elevationMark, string location, GlassLocationFormat format)
        {
            // A null location is treated as empty, giving e.g. 402A() in the default format.
            // Without a '(' the whole text is the code and the description is null, so the result
            // is 402A(3.1). TrimEnd(')') drops every trailing ')' from the description.
            location ??= string.Empty;
            var open = location.IndexOf('(');
            var code = (open < 0 ? location : location.Substring(0, open)).Trim();
            var description = open < 0 ? null : location.Substring(open + 1).TrimEnd().TrimEnd(')').Trim();
            if (format == GlassLocationFormat.ElevationMarkOnly)
                return elevationMark + "-" + code;
            return string.IsNullOrEmpty(description)
                ? elevationMark + "(" + code + ")"
                : elevationMark + "(" + code + "): " + description;
        }

        public decimal GetGlassCost(JobDataCache job)
        {
            // Builds the full grouped list on each call and sums TotalPriceByBlock over it.
            var list = GetFinalGlassListItems(job);
            return list.Sum(i => i.TotalPriceByBlock);
        }
    }
}
