/*
 * Contract with a single method that takes a Job to update.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

public interface IJobUpdateService
{
    void UpdateJob(Job job);
}
