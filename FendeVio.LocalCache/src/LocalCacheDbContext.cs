/*
 * EF Core model of the local cache: blobs keyed by Key, audit entries keyed by dataset and id, and
 * one sync state per dataset.
 */
using FendeVio.LocalCache.Entities;
using Microsoft.EntityFrameworkCore;

namespace FendeVio.LocalCache
{
    /// <summary>The local cache database (SQLite).</summary>
    public class LocalCacheDbContext : DbContext
    {
        public LocalCacheDbContext(DbContextOptions<LocalCacheDbContext> options) : base(options)
        {
        }

        public DbSet<LocalBlob> Blobs => Set<LocalBlob>();
        public DbSet<AuditLogEntry> AuditLogEntries => Set<AuditLogEntry>();
        public DbSet<AuditLogSyncState> AuditLogSyncStates => Set<AuditLogSyncState>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LocalBlob>(b =>
            {
                b.HasKey(x => x.Key);
                // The LastAccessUtcTicks index serves the newest-access Max queries in
                // EfLocalBlobCache.
                b.HasIndex(x => x.LastAccessUtcTicks);
            });

            modelBuilder.Entity<AuditLogEntry>(b =>
            {
                b.HasKey(x => new { x.DatasetId, x.Id });
                // The index uses the same dataset, timestamp and id order as the sort used to trim
                // and page audit entries.
                b.HasIndex(x => new { x.DatasetId, x.TimestampUtcTicks, x.Id });
            });

            modelBuilder.Entity<AuditLogSyncState>(b => b.HasKey(x => x.DatasetId));
        }
    }
}
