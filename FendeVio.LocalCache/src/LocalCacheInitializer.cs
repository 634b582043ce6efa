using System.IO;
using Microsoft.EntityFrameworkCore;

namespace FendeVio.LocalCache
{
    /// <summary>Makes sure the local cache database (and its folder) exists before anything reads it.</summary>
    public static class LocalCacheInitializer
    {
        public static void EnsureReady(IDbContextFactory<LocalCacheDbContext> contextFactory, LocalCacheOptions options)
        {
            var folder = Path.GetDirectoryName(options.DatabasePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using var db = contextFactory.CreateDbContext();
            db.Database.EnsureCreated();
        }
    }
}
