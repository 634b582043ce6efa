/*
 * Loads a job by id through the data-layer loader and returns it mapped to the Job view model.
 * Unlike the elevation loader, it looks nothing up itself: user defaults, vendor directory and the
 * glass-stop setting all come from the caller.
 */
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.Mappers;

namespace FendeVio.Services
{
    [Guid("70F619E4-1CC1-49B5-9C0E-F4EC15895B2F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class JobLoader : IJobLoader
    {
        private readonly IJobLoaderService jobLoaderService;
        private readonly IJobMapper jobMapper;

        public JobLoader(IJobLoaderService jobLoaderService, IJobMapper jobMapper)
        {
            this.jobLoaderService = jobLoaderService;
            this.jobMapper = jobMapper;
        }

        /// <summary>
        /// Maps the loaded model to the view model; elevationIdFilter is passed through to the
        /// loader.
        /// </summary>
        public Job Load(int jobId, UserDefaults userDefaults, string vendorDirectory, bool horizontalStopsRunFullLength, IntList elevationIdFilter = null)
        {
            // A null elevationIdFilter is forwarded unchanged; how it narrows the job's elevations
            // is decided by the loader service.
            var jobModel = jobLoaderService.Load(jobId, userDefaults, vendorDirectory, horizontalStopsRunFullLength, elevationIdFilter);
            return jobMapper.MapToViewModel(jobModel);
        }
    }
}
