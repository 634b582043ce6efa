/*
 * Tests three parts of the local cache, each test against its own SQLite file. The first is the
 * size-limited blob store with least-recently-used eviction. The second is the thumbnail path,
 * which downloads a stored resource once and then serves it locally. The third is the per-data-set
 * audit log with trimming and cursor paging. Open builds the factory and options every test starts
 * from, and Dispose removes the temporary folder afterwards.
 */
using Xunit;
using Estimating.Tests.Server;
using FendeVio.Api.Models;
using FendeVio.LocalCache;
using FendeVio.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MongoDB.Bson;

namespace Estimating.Tests.LocalCache;

/// <summary>
/// The local cache as App.RegisterLocalCacheServices joins it: a pooled context factory over a SQLite
/// file, made ready by LocalCacheInitializer, with the blob cache, its eviction and the file caches on top.
/// </summary>
public class LocalCacheTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and database,
    /// and Dispose deletes that folder.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "localcache-" + Guid.NewGuid().ToString("N"));

    private (IDbContextFactory<LocalCacheDbContext> Factory, LocalCacheOptions Options) Open(long maxBlobBytes)
    {
        var options = new LocalCacheOptions { DatabasePath = Path.Combine(_folder, "cache", "LocalCache.db"), MaxBlobBytes = maxBlobBytes };
        // With pooling off, each connection releases the SQLite file when it is disposed, so the
        // folder can be deleted afterwards.
        var dbOptions = new DbContextOptionsBuilder<LocalCacheDbContext>()
            .UseSqlite($"Data Source={options.DatabasePath};Pooling=False")
            .Options;
        var factory = new PooledDbContextFactory<LocalCacheDbContext>(dbOptions, poolSize: 1024);
        // Runs before the factory is returned, so every test works on a database that EnsureReady
        // has already prepared from these options.
        LocalCacheInitializer.EnsureReady(factory, options);
        return (factory, options);
    }

    public void Dispose()
    {
        // Only IOException is swallowed, so a file still in use leaves the folder behind instead
        // of failing the test; any other error still surfaces.
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { }
    }

    [Fact]
    public async Task Stores_and_returns_a_blob_and_evicts_the_least_recently_used_past_its_limit()
    {
        // Three 400-byte blobs total 1200 bytes, which is over the 1000 limit, so the third put
        // must evict one blob; keeping two leaves 800 bytes.
        var (factory, options) = Open(maxBlobBytes: 1000);
        var blobs = new EfLocalBlobCache(factory, new CacheEvictionService(factory, options));

        await blobs.PutAsync("a", Enumerable.Repeat((byte)1, 400).ToArray(), "image/png");
        await blobs.PutAsync("b", Enumerable.Repeat((byte)2, 400).ToArray(), "image/png");
        var a = await blobs.GetAsync("a");   // "a" is now used after "b"
        // At this point "b" was last touched before "a", so "b" is the blob evicted.
        await blobs.PutAsync("c", Enumerable.Repeat((byte)3, 400).ToArray(), "image/jpeg");

        Assert.NotNull(a);
        Assert.Equal("image/png", a!.ContentType);
        Assert.Equal(400, a.Data.Length);
        Assert.All(a.Data, x => Assert.Equal(1, x));
        Assert.Null(await blobs.GetAsync("b"));
        Assert.NotNull(await blobs.GetAsync("a"));
        Assert.Equal(3, (await blobs.GetAsync("c"))!.Data[0]);
    }

    [Fact]
    public async Task A_thumbnail_is_downloaded_once_then_served_from_the_local_cache()
    {
        // The server started here backs the api client used for the upload, delete and download
        // calls; SessionAsync gives a client for one team and session.
        await using var server = await StandIn.StartAsync();
        var (api, _) = await server.SessionAsync("team-a", "session-1");
        var name = new FendeVioResourceName(ResourceOwnerType.CALVOBEX, FendeVioResourceName.StoredResourceType.PartThumbnail, ObjectId.GenerateNewId().ToString(), "1234-thumb.png");
        byte[] png = [0x89, 0x50, 0x4E, 0x47, 7, 7, 7];
        await api.StoredResources.CreateAsync(new UploadStoredResourceRequest { FendeVioResourceName = name.ToString(), FileBytes = png, ContentType = "image/png" });

        var (factory, options) = Open(maxBlobBytes: 1 << 20);
        // The file cache takes a function that returns the client rather than the client itself;
        // here it always returns the test's one client.
        var files = new StoredResourceFileCache(new EfLocalBlobCache(factory, new CacheEvictionService(factory, options)), () => api);
        var thumbnails = new ThumbnailRequestCoordinator(files);

        // The first request finds nothing locally, so it fetches the thumbnail and stores it in
        // the blob cache.
        var first = await thumbnails.RequestAsync(name, new object());
        // After the resource is deleted on the server, the batch download answers 404, so the next
        // request cannot be served remotely.
        await api.StoredResources.DeleteAsync(name.ToString());
        await foreach (var gone in api.StoredResources.DownloadThumbnailsBatchStreamingAsync([name.ToString()]))
        {
            Assert.Equal(404, gone.Status);
        }
        var second = await thumbnails.RequestAsync(name, new object());
        // A name that was never uploaded yields null rather than an exception.
        var missing = await thumbnails.RequestAsync(name with { ResourceName = "none.png" }, new object());

        Assert.Equal(png, first);
        Assert.Equal(png, second);
        Assert.Null(missing);
    }

    [Fact]
    public async Task The_audit_log_keeps_the_newest_rows_and_pages_older_than_a_cursor()
    {
        var (factory, _) = Open(maxBlobBytes: 1 << 20);
        var log = new AuditLogCache(factory);
        // Rows sit 1 to 4 minutes after t0; their Ticks are the values passed as stopTicks and
        // returned in cursors.
        var t0 = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        // Two rows share a tick: the id breaks the tie ("b" is newer than "a").
        var rows = new[] { ("a", 1), ("b", 1), ("c", 2), ("d", 3), ("e", 4) }
            .Select(r => new AuditRecordListItem { Id = r.Item1, Timestamp = t0.AddMinutes(r.Item2), CollectionName = "Jobs", EntityId = "job-1" })
            .ToList();
        await log.UpsertAsync("ds-1", rows);
        // ds-2 gets only row "a", so the test can check that trimming ds-1 leaves another data set
        // alone.
        await log.UpsertAsync("ds-2", rows.Take(1));

        // Keeping the newest 4 of 5 drops "a" (minute 1, which loses the tie to "b"), and the
        // returned cursor names the oldest row kept: minute 1 with id "b".
        var cut = await log.TrimToNewestAsync("ds-1", 4);
        // Asks for Jobs rows older than the cursor at minute 2, id "c"; only "b" qualifies, since
        // "a" was trimmed.
        var page = await log.PageAsync("ds-1", 10, sinceTicks: null, stopTicks: t0.AddMinutes(2).Ticks, stopId: "c", collection: "Jobs", entityId: null);

        Assert.Equal(new AuditLogCursor(t0.AddMinutes(1).Ticks, "b"), cut);
        Assert.Equal(4, await log.CountAsync("ds-1"));
        Assert.Equal(1, await log.CountAsync("ds-2"));
        Assert.Equal(["b"], page.Select(r => r.Id));
        // With four rows and a limit of four nothing is removed, so no cursor is returned.
        Assert.Null(await log.TrimToNewestAsync("ds-1", 4));
    }
}
