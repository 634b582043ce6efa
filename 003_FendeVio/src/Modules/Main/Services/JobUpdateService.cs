using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// UpdateJob currently leaves the job unchanged, because the helper it calls has no body.
    /// </summary>
    public class JobUpdateService : IJobUpdateService
    {
        public void UpdateJob(Job job)
        {
            EnsureAssemblyPartsHaveAssemblyTypeSet(job);
        }

        private static void EnsureAssemblyPartsHaveAssemblyTypeSet(Job job)
        {
        }
    }
}
