/*
 * Declares a single synchronous operation that updates a given Job.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

public interface IJobUpdateService
{
    void UpdateJob(Job job);
}
