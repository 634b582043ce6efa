/*
 * Brings a Job up to date for the given user id.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Migration
{
    [Guid("DC2EBD06-DED2-4CAA-B4F1-2718E88C43F4")]
    [ComVisible(true)]
    public interface IJobUpdater
    {
        void EnsureUpToDate(Job job, int userId);
    }
}
