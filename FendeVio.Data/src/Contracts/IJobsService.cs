using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface IJobsService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Job>> GetByDatasetIdAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Job>> GetByDatasetIdAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Job> CreateAsync(Job job);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Job> CreateAsync(Job job, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<JobMetadata>> GetByDatasetIdJobMetadataAsync(bool? includeArchived);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<JobMetadata>> GetByDatasetIdJobMetadataAsync(bool? includeArchived, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<JobModel> GetByJobIdAsync(string jobId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<JobModel> GetByJobIdAsync(string jobId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> GetProcessedOverlayAsync(string jobId, int token);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> GetProcessedOverlayAsync(string jobId, int token, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<bool> UpdateIsArchivedAsync(string id, bool? isArchived);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<bool> UpdateIsArchivedAsync(string id, bool? isArchived, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<bool> UpdateIsReadOnlyAsync(string id, bool? isReadOnly);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<bool> UpdateIsReadOnlyAsync(string id, bool? isReadOnly, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<int> PatchAsync(string id, JobUpdateRequest patchRequest);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<int> PatchAsync(string id, JobUpdateRequest patchRequest, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<JobReportPatchResponse> PatchReportAsync(string id, JobReportPatchRequest reportRequest);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<JobReportPatchResponse> PatchReportAsync(string id, JobReportPatchRequest reportRequest, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<JobReportRead> GetReportAsync(string jobId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<JobReportRead> GetReportAsync(string jobId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Job> CopyToVendorAsync(CopyToVendorRequest request);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Job> CopyToVendorAsync(CopyToVendorRequest request, System.Threading.CancellationToken cancellationToken);

    }
}
