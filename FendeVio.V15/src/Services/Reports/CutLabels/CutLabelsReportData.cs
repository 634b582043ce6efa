/*
 * Holds the inputs for a cut labels report: the job, its stock list items, and top and left margin
 * adjustments applied when printing.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.CutLabels
{
    [ComVisible(true), Guid("6CFBDDE2-C05B-483D-B715-FF9B0DBD575A"), ClassInterface(ClassInterfaceType.None)]
    public class CutLabelsReportData : ICutLabelsReportData
    {
        public Job Job { get; set; }

        public StockListItems StockListItems { get; set; }

        public int TopMarginAdjustment { get; set; }

        public int LeftMarginAdjustment { get; set; }
    }
}
