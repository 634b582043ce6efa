/*
 * Assembles final parts report data from a job and the caller's user, company, vendor and line
 * items.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalParts
{
    [ComVisible(true)]
    [Guid("efaa14f3-d694-4659-a684-f4d990fe0fc7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFinalPartsReportService))]
    public class FinalPartsReportService : IFinalPartsReportService
    {
        /// <summary>
        /// Copies the job's name and default finish, maps its ProratePackagePrices setting to
        /// PriceByUnit, and assigns the line items as given. Any failure, such as a null job or
        /// null settings, is logged under this service's logger name and then rethrown with its
        /// original stack trace.
        /// </summary>
        public FinalPartsReportData CreateReportData(Job job, User user, Company company, Vendor vendor, FinalPartsReportItems finalPartsReportItems)
        {
            try
            {
                var reportData = new FinalPartsReportData()
                {
                    Company = company,
                    User = user,
                    Vendor = vendor,
                    JobName = job.Name,
                    FinishName = job.DefaultFinish,
                    LineItems = finalPartsReportItems,
                    PriceByUnit = job.Settings.ProratePackagePrices
                };
                return reportData;
                
            }
            catch (Exception e)
            {
                log4net.LogManager.GetLogger("FinalPartsReportService").Error(e.ToString());
                throw;
            }
        }
    }
}
