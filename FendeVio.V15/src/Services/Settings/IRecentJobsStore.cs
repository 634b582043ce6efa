/*
 * Recent jobs store: the last job, the last job for a vendor path, the full list, and Push.
 */
using System.Collections.Generic;

namespace FendeVio.Services.Settings
{
	public interface IRecentJobsStore
	{
		RecentJob GetLastJob();
		RecentJob GetLastVendorJob(string vendorPath);
		List<RecentJob> GetRecentJobs();
		void Push(RecentJob job);
	}
}
