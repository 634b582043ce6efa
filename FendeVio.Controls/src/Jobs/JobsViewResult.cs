using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Controls.Jobs
{
    [Guid("252C1D3C-FE9C-4861-AEDC-DE54AED6F0FE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JobsViewResult
    {
        /// <summary>
        /// Catalog stays null with this constructor.
        /// </summary>
        public JobsViewResult(int jobId)
        {
            JobId = jobId;
        }
        public JobsViewResult(Catalog catalog, int jobId)
        {
            Catalog = catalog;
            JobId = jobId;
        }

        public int JobId { get; }
        public Catalog Catalog { get; }
    }
}
