/*
 * Builds optimized cut list report data from a job, user, company, vendor and the optimized stock
 * list.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.CutList
{
    [Guid("C51DA692-CE82-4D49-8232-0EDFCB984AFE")]
    [ComVisible(true)]
    public interface IOptimizedCutListReportService
    {
        OptimizedCutListReportData CreateReportData(Job job, User user, Company company, Vendor vendor, StockListItems optimizedCutList);
    }
}
