/*
 * UpdateJob passes the given job to one private static step and returns nothing.
 */
namespace FendeVio.Modules.Main.Services;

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
