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
        /// Always returns an empty list; the items passed in are not read.
        /// </summary>
        public IEnumerable<OperableWindowReportRow> GetOperableWindowReportData(List<Models.OperableWindowItem> operableWindowItems)
        {
            var data = new List<OperableWindowReportRow>();
            return data;
        }
    }
}
