/*
 * Builds one glass report per requested elevation that has lites. Lites with identical glass
 * properties are merged into one entry whose quantity is the sum of their elevation quantities.
 * Each report's list is then sorted by description, glass type, label and thickness.
 */
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.Services.Reports.ElevationGlass
{
    [ComVisible(true), Guid("11966BAA-EAF1-470C-B950-B9983507013D"),
     ClassInterface(ClassInterfaceType.None),
     ComDefaultInterface(typeof(IElevationGlassReportService))]
    public class ElevationGlassReportService : IElevationGlassReportService
    {
        private readonly ILiteService liteService;
        private readonly IAppService appService;

        public ElevationGlassReportService(ILiteService liteService, IAppService appService)
        {
            this.liteService = liteService;
            this.appService = appService;
        }

        public ElevationGlassReportDataList GenerateReports(Job job, IntList elevationIds, Company company, Vendor vendor)
        {
            ElevationGlassReportDataList reports = new ElevationGlassReportDataList();
            // Indexing by an id that is not among the job's elevations throws
            // KeyNotFoundException.
            var elevationsById = job.Elevations.ToDictionary(e => e.Id);
            foreach (var elevId in elevationIds)
            {
                ElevationGlassReportData report = new ElevationGlassReportData
                {
                    Company = company,
                    Elevation = elevationsById[elevId],
                    Vendor = vendor,
                    User = appService.User,
                };

                var elevLites = this.liteService.FindByElevationId(elevId);

                // Elevations without lites produce no report, so the result may hold fewer entries
                // than the ids passed in.
                if (elevLites.Count != 0)
                {
                    // Label is not part of the key. Lites that differ only by label are merged,
                    // and the first one's label is kept.
                    var glassGroups = elevLites.GroupBy(l => new { l.Description, l.GlassType, l.Height, l.RightHeight, l.Width, l.UserDefinedType, l.Thickness, l.PricePerSquareFoot, l.GlassId });

                    LiteList combinedLites = new LiteList();
                    foreach (var glassGroup in glassGroups)
                    {
                        // The first lite is copied so that setting the summed quantity does not
                        // change the lite returned by the service.
                        var lite = glassGroup.First().DeepCopy();
                        lite.ElevationQuantity = glassGroup.Sum(l => l.ElevationQuantity);
                        combinedLites.Add(lite);
                    }
                    combinedLites.Sort(SortLites);
                    report.Lites = combinedLites;
                    reports.Add(report);
                }
            }
            return reports;
        }

        /// <summary>
        /// Orders by description, then glass type, then label, then thickness; each later field is
        /// consulted only when all earlier ones tie.
        /// </summary>
        private int SortLites(Lite l1, Lite l2)
        {
            int result;
            result = l1.Description.CompareTo(l2.Description);
            if(result != 0)
            {
                return result;
            }

            result = l1.GlassType.CompareTo(l2.GlassType);
            if(result != 0)
            {
                return result;
            }

            result = l1.Label.CompareTo(l2.Label);
            if(result != 0)
            {
                return result;
            }

            result = l1.Thickness.CompareTo(l2.Thickness);
            return result;
        }
    }
}
