/*
 * Data for the cut labels report: the job, its stock list items, and integer top and left margin
 * adjustments.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.CutLabels
{
    [Guid("2C289816-C73F-4B32-AD27-A6D15E4CA861")]
    [ComVisible(true)]
    public interface ICutLabelsReportData
	{
		Job Job { get; set; }
		StockListItems StockListItems { get; set; }
		int TopMarginAdjustment { get; set; }
		int LeftMarginAdjustment { get; set; }
	}
}
