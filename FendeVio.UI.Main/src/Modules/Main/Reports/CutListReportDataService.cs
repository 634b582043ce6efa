namespace FendeVio.Modules.Main.Reports
{
    /// <summary>
    /// Holds only a column-count constant.
    /// </summary>
    class CutListReportDataService
    {
        private const int NUMBER_OF_REPORT_COLUMNS = 6;

        public CutListReportDataService()
        {

        }

    }
}
