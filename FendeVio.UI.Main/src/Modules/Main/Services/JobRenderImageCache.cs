using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Per-job image cache keyed weakly on the JobDataCache, so a job's images become collectable
    /// once its cache is no longer referenced elsewhere.
    /// </summary>
    public static class JobRenderImageCache
    {
        private static readonly ConditionalWeakTable<JobDataCache, Entry> _entries =
            new ConditionalWeakTable<JobDataCache, Entry>();

        public static Entry For(JobDataCache jobCache)
        {
            // GetOrCreateValue adds an empty Entry on first lookup, so callers never get null for
            // a non-null cache.
            return _entries.GetOrCreateValue(jobCache);
        }

        public class Entry
        {
            /// <summary>
            /// Glass product makeup key → image for Final Glass ProductMakeup tooltips.
            /// </summary>
            public Dictionary<string, Image> GlassProductMakeupImages { get; set; } = new Dictionary<string, Image>();

            /// <summary>
            /// ElevationId → image of the elevation.
            /// </summary>
            public Dictionary<string, Image> ElevationImages { get; set; } = new Dictionary<string, Image>();
        }
    }
}
