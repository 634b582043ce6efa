/*
 * Drives the API client against ApiHandler, which answers in process and records each request. The
 * tests check how failures surface and when reads are served from the memory cache. A refused call
 * becomes an ApiException, typed with ProblemDetails only when the body is problem JSON, and a 204
 * answer to a read is also an exception. The cache tests count recorded requests to see which
 * calls reached the server.
 */
using System.Net;
using Microsoft.Extensions.Caching.Memory;
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using Xunit;

namespace Estimating.Tests.Data;

public class ApiClientTests
{
    /// <summary>
    /// Each client gets a new memory cache, so cached reads never carry over between tests; the
    /// address is never contacted because the handler answers every request.
    /// </summary>
    private static ApiClient Client(ApiHandler handler)
        => new ApiClient("http://127.0.0.1:5080", new HttpClient(handler), new MemoryCache(new MemoryCacheOptions()));

    [Fact]
    public async Task ARefusedCallRaisesApiExceptionWithTheStatusAndProblemDetails()
    {
        // Deleting a vendor that still has jobs is refused.
        var handler = new ApiHandler((request, _) => ApiHandler.Json(
            new ProblemDetails { Title = "Job Dependency Found", Detail = "Vendor " + ApiHandler.Query(request, "vendorId") + " has jobs.", Status = 409 },
            HttpStatusCode.Conflict, "application/problem+json"));
        var api = Client(handler);

        var exception = await Assert.ThrowsAsync<ApiException<ProblemDetails>>(() => api.Vendors.DeleteVendorAsync("v-7"));

        Assert.Equal(409, exception.StatusCode);
        Assert.Equal("Vendor v-7 has jobs.", exception.Result.Detail);
        Assert.Equal("Job Dependency Found", exception.GetProblemDetails().Title);
        // Exactly one DELETE to the vendor delete path was sent, with no retry.
        var (method, uri, _) = Assert.Single(handler.Requests);
        Assert.Equal(HttpMethod.Delete, method);
        Assert.Equal("/api/Vendors/DeleteVendor", uri.AbsolutePath);
    }

    [Fact]
    public async Task ANonJsonErrorAndANoContentAnswerToAReadAreApiExceptions()
    {
        var handler = new ApiHandler((request, _) => request.RequestUri.AbsolutePath.EndsWith("GetLatestUpdate")
            ? new HttpResponseMessage(HttpStatusCode.NoContent)
            : new HttpResponseMessage(HttpStatusCode.Forbidden) { Content = new StringContent("not for " + ApiHandler.Query(request, "jobId")) });
        var api = Client(handler);

        // 204 means no record: the cache clients read it from the exception.
        var noContent = await Assert.ThrowsAsync<ApiException>(() => api.LatestUpdates.GetLatestUpdateAsync("DoorLeaves", "v-1"));
        Assert.Equal(204, noContent.StatusCode);

        var forbidden = await Assert.ThrowsAsync<ApiException>(() => api.Jobs.GetByJobIdAsync("job-3"));
        // A plain-text 403 body gives the untyped exception, with the raw text kept in Response.
        Assert.IsNotType<ApiException<ProblemDetails>>(forbidden);
        Assert.Equal(403, forbidden.StatusCode);
        Assert.Equal("not for job-3", forbidden.Response);
        // TryGetForbiddenDetails finds the 403 exception but has no problem details to return.
        Assert.True(forbidden.TryGetForbiddenDetails(out var found, out var details));
        Assert.Same(forbidden, found);
        Assert.Null(details);
    }

    [Fact]
    public async Task VendorReadsAreServedFromTheCacheUntilAChangeDropsTheList()
    {
        var handler = new ApiHandler((request, body) => request.RequestUri.AbsolutePath switch
        {
            "/api/Vendors/GetById" => ApiHandler.Json(new Vendor(ApiHandler.Query(request, "vendorId"), "Vendor")),
            "/api/Vendors/GetAll" => ApiHandler.Json(new List<Vendor> { new Vendor("v-1", "Vendor") }),
            "/api/Vendors/Create" => ApiHandler.Json(ApiHandler.Read<Vendor>(body)),
            _ => new HttpResponseMessage(HttpStatusCode.NotFound)
        });
        var api = Client(handler);

        var first = await api.Vendors.GetByIdAsync("v-1");
        var second = await api.Vendors.GetByIdAsync("v-1");
        Assert.Equal("v-1", first.Id);
        // The same instance comes back, so the second read was served from the cache.
        Assert.Same(first, second);
        Assert.Single(handler.Requests);

        await api.Vendors.GetAllAsync();
        await api.Vendors.GetAllAsync();
        // The list is cached too: two GetAll calls produce one request.
        Assert.Equal(2, handler.Requests.Count);

        await api.Vendors.CreateAsync(new Vendor("v-2", "New vendor"));
        await api.Vendors.GetAllAsync();
        // Create sends one request and drops the cached list, so the next GetAll goes to the
        // server; these are requests 3 and 4.
        Assert.Equal(4, handler.Requests.Count);
        // The created vendor is cached under its id.
        Assert.Equal("New vendor", (await api.Vendors.GetByIdAsync("v-2")).Name);
        Assert.Equal(4, handler.Requests.Count);
    }

    [Fact]
    public async Task PredefinedDoorLeavesOfAnotherParentVendorAreThatVendorsOwn()
    {
        // Parent p-1 has an update record; p-2 has none (204).
        var handler = new ApiHandler((request, _) => request.RequestUri.AbsolutePath switch
        {
            "/api/LatestUpdates/GetLatestPredefinedUpdate" => ApiHandler.Query(request, "vendorId") == "p-1"
                ? ApiHandler.Json(new Update { CollectionName = "PredefinedDoorLeaves", VendorId = "p-1", LastUpdated = new DateTime(2024, 5, 1) })
                : new HttpResponseMessage(HttpStatusCode.NoContent),
            "/api/DoorLeaves/GetAllPredefinedByVendorId" => ApiHandler.Json(new List<DoorLeaf> { new DoorLeaf { Id = "leaf-of-" + ApiHandler.Query(request, "vendorId") } }),
            _ => new HttpResponseMessage(HttpStatusCode.NotFound)
        });
        var api = Client(handler);

        // The 204 update answer for p-2 does not stop its leaves from being fetched, and each
        // vendor gets the leaves asked for under its own id.
        Assert.Equal("leaf-of-p-1", Assert.Single(await api.DoorLeaves.GetAllPredefinedByVendorIdAsync("p-1")).Id);
        Assert.Equal("leaf-of-p-2", Assert.Single(await api.DoorLeaves.GetAllPredefinedByVendorIdAsync("p-2")).Id);
    }
}
