/*
 * Runs the audit history sync against an in-memory fake feed and a real SQLite audit cache in a
 * temp folder. The feed pages newest first below a (timestamp, id) cursor and can be limited to
 * rows from a given time on. Sync pages the whole history into the cache and reports saved counts
 * as it goes. A later run takes only newer rows, and a row limit stops paging once that many of
 * the newest rows are stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor.ChangeLog;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The change log's history sync: the audit feed of the API into the local audit cache.</summary>
public class EditorChangeLogTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so tests never share a database file.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "changelog-" + Guid.NewGuid().ToString("N"));
    private static readonly DateTime T0 = new(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Deleting the folder is best effort; an IOException from a file still in use is ignored.
    /// </summary>
    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { }
    }

    private AuditLogCache OpenCache()
    {
        // The cache database lives in the test folder, with a blob cap of 1 << 20 = 1,048,576
        // bytes.
        var options = new LocalCacheOptions { DatabasePath = Path.Combine(_folder, "LocalCache.db"), MaxBlobBytes = 1 << 20 };
        // Pooling=False keeps SQLite connections from staying open in a pool after use, so the
        // file can be deleted in Dispose.
        var dbOptions = new DbContextOptionsBuilder<LocalCacheDbContext>().UseSqlite($"Data Source={options.DatabasePath};Pooling=False").Options;
        var factory = new PooledDbContextFactory<LocalCacheDbContext>(dbOptions, poolSize: 64);
        // EnsureReady prepares the database before the cache is built on the factory.
        LocalCacheInitializer.EnsureReady(factory, options);
        return new AuditLogCache(factory);
    }

    /// <summary>The server's feed: newest first, pages below a (timestamp, id) cursor, rows from a time on.</summary>
    private static IAdminAuditRecordsService Feed(List<AuditRecordListItem> server) =>
        EditorDocumentsEmptyStateTests.Proxy<IAdminAuditRecordsService>((name, a) =>
        {
            if (name != "GetFeedAsync") throw new NotSupportedException(name);
            int take = (int)a![0]!;
            var before = (DateTime?)a[1];
            var beforeId = (string?)a[2];
            var since = (DateTime?)a[3];
            // A row qualifies if it is strictly older than the cursor time, or has the same time
            // and an ordinally smaller id. That tie-break keeps rows with equal timestamps from
            // repeating or being skipped across pages.
            var rows = server.OrderByDescending(r => r.Timestamp).ThenByDescending(r => r.Id, StringComparer.Ordinal)
                .Where(r => before == null || r.Timestamp < before || (r.Timestamp == before && string.CompareOrdinal(r.Id, beforeId) < 0))
                .Where(r => since == null || r.Timestamp >= since)
                .ToList();
            // HasMore is true whenever more rows qualify than were taken.
            return Task.FromResult(new AuditRecordFeed { Records = rows.Take(take).ToList(), HasMore = rows.Count > take });
        });

    /// <summary>
    /// Ids are zero-padded to five digits, so ordinal order matches minute order; minute 1202 gives
    /// "r01202".
    /// </summary>
    private static AuditRecordListItem Row(int minute) =>
        new() { Id = "r" + minute.ToString("D5"), Timestamp = T0.AddMinutes(minute), CollectionName = "Jobs", EntityId = "job-1" };

    private sealed class Recorder : IProgress<AuditSyncProgress>
    {
        public List<AuditSyncProgress> Reports { get; } = new();
        public void Report(AuditSyncProgress value) => Reports.Add(value);
    }

    [Fact]
    public async Task The_first_sync_pages_the_whole_history_and_the_next_takes_only_newer_rows()
    {
        // 1200 rows, one per minute.
        var server = Enumerable.Range(0, 1200).Select(Row).ToList();
        var cache = OpenCache();
        var sync = new AuditHistorySync(Feed(server), cache);
        var progress = new Recorder();

        await sync.RunAsync("ds", null, progress, CancellationToken.None);

        Assert.Equal(1200, await cache.CountAsync("ds"));
        // The reported counts 500, 1000 and 1200 show pages of 500, with the last report marking
        // the history complete.
        Assert.Equal(new[] { 500, 1000, 1200 }, progress.Reports.Select(p => p.SavedCount));
        Assert.True(progress.Reports[^1].HistoryComplete);

        server.AddRange(Enumerable.Range(1200, 3).Select(Row));
        // The second run adds only the three newer rows, giving 1203, and the newest row is
        // "r01202".
        await sync.RunAsync("ds", null, null, CancellationToken.None);

        Assert.Equal(1203, await cache.CountAsync("ds"));
        var newest = await cache.PageAsync("ds", 1, null, null, null, null, null);
        Assert.Equal("r01202", newest.Single().Id);
    }

    [Fact]
    public async Task A_row_limit_keeps_the_newest_rows_and_stops_the_sync_there()
    {
        var cache = OpenCache();
        var sync = new AuditHistorySync(Feed(Enumerable.Range(0, 1200).Select(Row).ToList()), cache);
        var progress = new Recorder();

        // With a limit of 700, paging stops after 500 + 200 rows, and the run still reports the
        // history as complete.
        await sync.RunAsync("ds", 700, progress, CancellationToken.None);

        Assert.Equal(700, await cache.CountAsync("ds"));
        Assert.Equal(new[] { 500, 700 }, progress.Reports.Select(p => p.SavedCount));
        Assert.True(progress.Reports[^1].HistoryComplete);
        var oldest = await cache.PageAsync("ds", 1000, null, null, null, null, null);
        // The 700 newest rows run from minute 1199 down to minute 500, so the oldest row kept is
        // "r00500".
        Assert.Equal("r00500", oldest[^1].Id);
    }
}
