using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>Builds the report snapshot of a processed job.</summary>
    public interface IJobReportBuilder
    {
        FendeVio.Models.JobReport Build(FendeVio.Models.Job job, JobDataCache cache);
    }
}
