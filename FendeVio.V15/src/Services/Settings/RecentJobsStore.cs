/*
 * Remembers recently opened jobs as a RecentJobsData object kept in a roaming user settings store.
 * The object holds a newest-first list capped at five jobs and a map from vendor path to the last
 * job touched in that vendor. Push loads the stored data, updates both collections and saves it
 * back. The getters reload on every call and return null or an empty list when nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Utilities;

namespace FendeVio.Services.Settings
{
    [ComVisible(true)]
    [Guid("08e2e7d0-6e60-4fce-bfa6-b2eae56a3b1b")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class RecentJob
    {
        public string VendorPath { get; set; }
        public int JobId { get; set; }
        public string JobName { get; set; }
        public DateTime LastOpened { get; set; }
    }

    [ComVisible(false)]
    public class RecentJobsData
    {
        /// <summary>
        /// One entry per vendor path, so a later push for the same vendor replaces the earlier job.
        /// </summary>
        public Dictionary<string, RecentJob> LastJobByVendor = new Dictionary<string, RecentJob>();
        public List<RecentJob> RecentJobs = new List<RecentJob>();
    }

    [ComVisible(true)]
    [Guid("22348f47-dbba-4526-9c90-9875b6085add")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class RecentJobsStore : IRecentJobsStore
    {
        private const int MAX_REMEMBERED_JOBS = 5;
        private const int AT_TOP_OF_LIST = 0;
        private readonly IUserSettingsStore userSettingsStore;

        public RecentJobsStore()
        { }

        public RecentJobsStore(IUserSettingsStore userSettingsStore)
        {
            this.userSettingsStore = userSettingsStore;
            // Roaming is switched on before any load or save goes through the store.
            this.userSettingsStore.IsRoaming = true;
        }

        /// <summary>
        /// Push a job onto a list of most recently touched jobs.
        /// </summary>
        /// <remarks>
        /// <para>Implements a queue that tracks the last few most recently touched (added or 
        /// opened) jobs.</para>
        /// 
        /// <para>If this job already exists in the list, moves it up to the top of the list.</para>
        /// 
        /// <para>When the number of remembered jobs exceeds the configured value, will drop the 
        /// last job from the list.</para>
        /// </remarks>
        /// <param name="job"></param>
        public void Push(RecentJob job)
        {
            // When no settings are stored yet, an empty data set is used.
            var data = userSettingsStore.LoadUserSettings<RecentJobsData>() ?? new RecentJobsData();

            PushToRecentJobsList(job, data);
            PushToLastJobByVendorDictionary(job, data);

            userSettingsStore.SaveUserSettings(data);
        }

        static void PushToLastJobByVendorDictionary(RecentJob job, RecentJobsData data)
        {
            var lastJobByVendor = data.LastJobByVendor;
            lastJobByVendor.Remove(job.VendorPath);
            // Remove comes first because Add throws on an existing key. Remove on a missing key
            // does nothing.
            lastJobByVendor.Add(job.VendorPath, job);
        }

        static void PushToRecentJobsList(RecentJob job, RecentJobsData data)
        {
            var recentJobs = data.RecentJobs;
            // A job is identified by vendor path plus job id, so the same id under another vendor
            // is a separate entry. Example: with [A,B,C,D,E], pushing C gives [C,A,B,D,E]. Pushing
            // a new F then gives six entries, and E is dropped from the end.
            recentJobs.RemoveAll(rj => rj.VendorPath == job.VendorPath && rj.JobId == job.JobId);
            recentJobs.Insert(AT_TOP_OF_LIST, job);
            while (recentJobs.Count > MAX_REMEMBERED_JOBS)
            {
                recentJobs.RemoveAt(recentJobs.Count - 1);
            }
        }

        public RecentJob GetLastVendorJob(string vendorPath)
        {
			var data = userSettingsStore.LoadUserSettings<RecentJobsData>();
            if (data == null || data.LastJobByVendor == null)
            {
                return null;
            }
			
            // TryGetValue leaves result null when the vendor has no entry.
            data.LastJobByVendor.TryGetValue(vendorPath, out RecentJob result);

            return result;
        }

        public RecentJob GetLastJob()
        {
            var data = userSettingsStore.LoadUserSettings<RecentJobsData>();
            if (data == null || data.RecentJobs == null)
            {
                return null;
            }
            // Index 0 is the most recently pushed job, and an empty list gives null.
            return data.RecentJobs.FirstOrDefault();
        }

        [ComVisible(false)]
        public List<RecentJob> GetRecentJobs()
        {
            var rJobsData = userSettingsStore.LoadUserSettings<RecentJobsData>();
            // Never returns null: an absent data set or list becomes a new empty list.
            return rJobsData?.RecentJobs ?? new List<RecentJob>();
        }


    }
}
