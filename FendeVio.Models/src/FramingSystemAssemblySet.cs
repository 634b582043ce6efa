using System;

namespace FendeVio.Models
{
    /// <summary>
    /// Lookups over job-scoped assembly-set storage. The asm-set
    /// identity is a <see cref="FendeVioResourceName"/> with
    /// ResourceType="asm-set" and ResourceName=&lt;framing-system id&gt;.
    /// </summary>
    public static class FramingSystemAssemblySet
    {
        private const string ASSET_TYPE = "asm-set";

        /// <summary>
        /// Build the team-owned source for a vendor catalog's framing-system
        /// assembly set.
        /// </summary>
        public static FendeVioResourceName ForCatalog(string vendorId, string framingSystemId)
            => new FendeVioResourceName(ResourceOwnerType.Team, ASSET_TYPE, vendorId, framingSystemId);

        /// <summary>
        /// Build the source backing one framing system's job assembly set.
        /// </summary>
        /// <param name="jobId">Job owning the copied assembly/part data.</param>
        /// <param name="framingSystemId">Framing-system ID used as the resource name.</param>
        /// <returns>Row-level source for the framing-system assembly set.</returns>
        public static FendeVioResourceName For(string jobId, string framingSystemId)
        {
            // Job IDs match case-insensitively in BelongsTo. Framing-system IDs must match
            // exactly.
            return FendeVioResourceName.ForJob(jobId, ASSET_TYPE, framingSystemId);
        }

        /// <summary>
        /// Return whether a source points at the job-owned asm-set for a
        /// specific job and framing system. Comparison is case-insensitive for
        /// job ID and exact for framing-system ID.
        /// </summary>
        /// <param name="source">Resource name being compared against the job and framing system.</param>
        /// <param name="jobId">Job ID to match.</param>
        /// <param name="framingSystemId">Framing-system ID to match.</param>
        /// <returns>True if the source is a job-scoped asm-set for the pair.</returns>
        /// <example>
        /// <code>
        /// var source = FramingSystemAssemblySet.For(job.Id, laminatedIn.FramingSystemId);
        /// bool belongs = FramingSystemAssemblySet.BelongsTo(source, job.Id, laminatedIn.FramingSystemId);
        /// // belongs == true
        /// </code>
        /// </example>
        public static bool BelongsTo(FendeVioResourceName source, string jobId, string framingSystemId)
        {
            // The resource type is checked first, so sources that are not job asm-sets are
            // rejected before any ID comparison.
            return IsJobAssemblySet(source)
                && string.Equals(source.JobId, jobId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(source.ResourceName, framingSystemId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Return whether a source is any job-scoped framing-system assembly
        /// set. <see cref="BelongsTo"/> adds job/system scoping on top of this.
        /// </summary>
        /// <param name="source">Resource name to inspect.</param>
        /// <returns>True for job-scoped <c>asm-set</c> resources.</returns>
        public static bool IsJobAssemblySet(FendeVioResourceName source)
        {
            // The type comparison ignores case, so "ASM-SET" also matches.
            return source.IsJobScoped && string.Equals(source.ResourceType, ASSET_TYPE, StringComparison.OrdinalIgnoreCase);
        }
    }
}
