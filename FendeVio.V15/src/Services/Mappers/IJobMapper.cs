/*
 * Maps between JobModel and Job; here only the Job-to-model direction can skip nested models, the
 * reverse of the elevation mapper.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Mappers
{
    [Guid("11075FC0-A354-417B-BC0A-B4B0A80EC0AC")]
    [ComVisible(true)]
    public interface IJobMapper
    {
        Job MapToViewModel(JobModel jobDto);
        JobModel MapToModel(Job job, bool ignoreNestedModels = false);
    }
}
