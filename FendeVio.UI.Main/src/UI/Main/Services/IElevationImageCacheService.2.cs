/*
 * Declares one asynchronous step that ensures proposal images exist for a job and its cache.
 */
using System.Threading.Tasks;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services;

public interface IElevationImageCacheService
{
    Task EnsureProposalImagesAsync(Job job, JobDataCache jobCache);
}
