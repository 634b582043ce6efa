using System.Drawing;
using System.Runtime.CompilerServices;
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Per-job GDI <see cref="Image"/> cache.
/// Keyed by the <see cref="JobDataCache"/> instance through a ConditionalWeakTable, so entries
/// go away once the job cache is no longer referenced.
/// </summary>
public static class JobRenderImageCache
{
    /// <summary>
    /// The table holds its keys weakly and each entry lives as long as its key, so no removal is
    /// needed; lookups use reference identity, not equality.
    /// </summary>
    private static readonly ConditionalWeakTable<JobDataCache, Entry> _entries = new();

    /// <summary>
    /// Returns (creating on first access) the <see cref="Entry"/> for the specified job cache.
    /// </summary>
    public static Entry For(JobDataCache jobCache)
        => _entries.GetOrCreateValue(jobCache);

    /// <summary>Image maps for one job.</summary>
    public class Entry
    {
        /// <summary>Glass product makeup drawings.</summary>
        public Dictionary<string, Image> GlassProductMakeupImages { get; set; } = new();

        /// <summary>Per-elevation images.</summary>
        public Dictionary<string, Image> ElevationImages { get; set; } = new();
    }
}
