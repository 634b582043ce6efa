/*
 * COM job repair: RemoveDuplicateParts works from a job id, while EnsureValidFinish works on a
 * loaded Job.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("30C531F0-7D58-439E-B6B2-F8D1DA28719B")]
    [ComVisible(true)]
    public interface IJobRepairService
    {
        void RemoveDuplicateParts(int jobId);
        void EnsureValidFinish(Job job);
    }
}
