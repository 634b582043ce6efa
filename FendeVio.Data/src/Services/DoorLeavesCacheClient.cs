/*
 * Wraps the door-leaf API with an in-memory cache of two lists: the leaves of one user vendor and
 * the predefined leaves of one parent vendor. Each list is paired with the latest-update record it
 * was loaded under. Each cached read first asks the latest-updates service for the current record,
 * and refetches the list only when its LastUpdated value or vendor differs. Reads return deep
 * copies, so callers can change the results without touching the cache. CreateAsync, UpdateAsync
 * and DeleteByIdAsync send to the API first and then run the same check, so the user list catches
 * up.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

public class DoorLeavesCacheClient : IDoorLeavesService
{
    /// <summary>
    /// Both services are built from the same base URL and HttpClient. The door-leaf service
    /// supplies the lists, and the latest-updates service supplies the timestamps that decide when
    /// to reload them.
    /// </summary>
    private readonly DoorLeavesService _doorLeavesService;
    private readonly LatestUpdatesService _latestUpdatesService;
    /// <summary>
    /// The record the user list was loaded under. Setting it to null makes the next user read
    /// reload the list unconditionally.
    /// </summary>
    public Update UserUpdate { get; set; }
    public Update PredefinedUpdate { get; set; }
    /// <summary>
    /// Never handed out directly; every read path copies each leaf first.
    /// </summary>
    private IReadOnlyList<DoorLeaf> UserCache { get; set; }
    private IReadOnlyList<DoorLeaf> PredefinedCache { get; set; }
    /// <summary>
    /// Collection keys that select which latest-update record belongs to each list.
    /// </summary>
    public const string USER_DOOR_LEAVES_COLLECTION_NAME = "DoorLeaves";
    public const string PREDEFINED_DOOR_LEAVES_COLLECTION_NAME = "PredefinedDoorLeaves";

    public DoorLeavesCacheClient(string baseUrl, HttpClient client) {
        _doorLeavesService = new DoorLeavesService(baseUrl, client);
        _latestUpdatesService = new LatestUpdatesService(baseUrl, client);
    }

    /// <summary>
    /// Drops both records and lists, so the next read of either kind fetches from the API.
    /// </summary>
    public void ClearCache() {
        UserUpdate = null;
        PredefinedUpdate = null;
        UserCache = null;
        PredefinedCache = null;
    }

    /// <summary>
    /// For example, if the cache holds vendor "A" at LastUpdated T1 and the server still reports
    /// T1, the copies are returned after one update lookup. If it reports T2, or the cache belongs
    /// to vendor "B", the list is refetched and the new record is stored.
    /// </summary>
    private async Task<List<DoorLeaf>> CheckUserUpdateAndGetCache(string userVendorId) {
        var update = await GetLatestUpdate(userVendorId);

        // An empty slot (the first call, after ClearCache, or after GetByIdAsync nulls it) loads
        // the list before any comparison.
        if (UserUpdate == null || UserUpdate?.CollectionName == null) {
            UserUpdate = update;
            UserCache = await _doorLeavesService.GetAllByVendorIdAsync(userVendorId);
        }

        if (update != null) {
            if (update.LastUpdated == UserUpdate.LastUpdated && UserUpdate.VendorId == userVendorId) {
                return UserCache
                    .Select(i => i.DeepCopy())
                    .ToList();
            }
            else {
                UserCache = await _doorLeavesService.GetAllByVendorIdAsync(userVendorId);
                UserUpdate = update;
            }
        }

        return UserCache
            .Select(i => i.DeepCopy())
            .ToList() ?? throw new Exception("Unset cache was not expected.");
    }

    /// <summary>
    /// Fetches the user collection's latest-update record for this vendor, creating one when none
    /// exists.
    /// </summary>
    private async Task<Update> GetLatestUpdate(string userVendorId) {
        Update update = null;
        try {
            update = await _latestUpdatesService.GetLatestUpdateAsync(USER_DOOR_LEAVES_COLLECTION_NAME, userVendorId);
        }
        catch (ApiException ex) {
            // Any other status code propagates to the caller of the cache method.
            if (ex.StatusCode != 204) {
                // 204 is used for no data found
                throw;
            }
        }

        // With no record found, one is created, so later calls have a timestamp to compare
        // against.
        if (update == null) {
            update = await _latestUpdatesService.CreateAsync(userVendorId, USER_DOOR_LEAVES_COLLECTION_NAME);
        }

        return update;
    }

    /// <summary>
    /// Unlike the user path, no record is created here. A null result means the cached predefined
    /// list for the same parent vendor is never refreshed until ClearCache is called.
    /// </summary>
    private async Task<Update> GetLatestPredefinedUpdate(string parentVendorId) {
        Update update = null;

        try {
            update = await _latestUpdatesService.GetLatestPredefinedUpdateAsync(
                collection: PREDEFINED_DOOR_LEAVES_COLLECTION_NAME,
                vendorId: parentVendorId);
        }
        catch (ApiException ex) {
            if (ex.StatusCode != 204) {
                // 204 is used for no data found
                throw;
            }
        }

        return update;
    }

    private async Task<List<DoorLeaf>> CheckPredefinedUpdateAndGetCache(string parentVendorId) {
        var update = await GetLatestPredefinedUpdate(parentVendorId);

        // Unlike the user path, a different parent vendor also triggers an immediate reload here,
        // before the timestamp check.
        if (PredefinedUpdate == null || PredefinedUpdate?.CollectionName == null || PredefinedUpdate.VendorId != parentVendorId) {
            PredefinedUpdate = update;
            PredefinedCache = await _doorLeavesService.GetAllPredefinedByVendorIdAsync(parentVendorId);
        }

        if (update != null) {
            // Right after a reload above, PredefinedUpdate is this same record, so the list is not
            // fetched a second time when its VendorId equals the requested id.
            if (update.LastUpdated == PredefinedUpdate.LastUpdated && PredefinedUpdate.VendorId == parentVendorId) {
                return PredefinedCache
                    .Select(i => i.DeepCopy())
                    .ToList();
            }
            else {
                PredefinedUpdate = update;
                PredefinedCache = await _doorLeavesService.GetAllPredefinedByVendorIdAsync(parentVendorId);
            }
        }

        return PredefinedCache
            .Select(i => i.DeepCopy())
            .ToList() ?? throw new Exception("Unset cache was not expected.");
    }

    public async Task<DoorLeaf> CreateAsync(FendeVio.Api.Models.CreateDoorLeafRequest createDoorLeafRequest) {
        // The create reaches the API before the check. The check then reloads UserCache if the
        // server's update record moved, and its returned list is discarded.
        var doorLeaf = await _doorLeavesService.CreateAsync(createDoorLeafRequest);
        await CheckUserUpdateAndGetCache(createDoorLeafRequest.VendorId);

        return doorLeaf;
    }

    public Task<DoorLeaf> CreateAsync(FendeVio.Api.Models.CreateDoorLeafRequest createDoorLeafRequest, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public Task<List<DoorLeaf>> CreateBulkAsync(List<FendeVio.Api.Models.CreateDoorLeafRequest> createDoorLeafRequest, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public Task DeleteAsync(string id) {
        throw new NotImplementedException();
    }

    public Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public Task<List<DoorLeaf>> GetAllAsync(string vendorId) {
        throw new NotImplementedException();
    }

    public Task<List<DoorLeaf>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public async Task<List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId) {
        return await CheckUserUpdateAndGetCache(vendorId);
    }

    public Task<List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public async Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId) {
        return await CheckPredefinedUpdateAndGetCache(vendorId);
    }

    public Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public Task<DoorLeaf> GetAsync(string id) {
        // Goes straight to the API; this lookup neither reads nor fills the cache.
        return _doorLeavesService.GetAsync(id);
    }

    public Task<DoorLeaf> GetAsync(string id, System.Threading.CancellationToken cancellationToken) {
        return _doorLeavesService.GetAsync(id, cancellationToken);
    }

    public Task<DoorLeaf> GetPredefinedAsync(string id) {
        throw new NotImplementedException();
    }

    public Task<DoorLeaf> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public async Task<DoorLeaf> UpdateAsync(DoorLeaf doc) {
        var response = await _doorLeavesService.UpdateAsync(doc);
        // The refresh uses the document's VendorId, so only that vendor's cached list is checked.
        await CheckUserUpdateAndGetCache(doc.VendorId);
        return response;
    }

    public Task<DoorLeaf> UpdateAsync(DoorLeaf doc, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public async Task<DoorLeaf> GetByIdAsync(string id, string vendorId) {
        var userCache = await CheckUserUpdateAndGetCache(vendorId);

        // The list holds copies, so the leaf found here can be changed without affecting the
        // cache.
        var e = userCache.FirstOrDefault(d => d.Id == id);
        if (e != null) {
            return e;
        }

        // If the door isn't in the cache, then check the DB
        var door = await _doorLeavesService.GetByIdAsync(id, vendorId);
        // A leaf the API has but the cache lacks means the cached list is behind. Nulling
        // UserUpdate forces the next cached read to reload the whole list, even when the timestamp
        // is unchanged.
        if (door != null) {
            UserUpdate = null;
        }   
        return door;
    }

    public Task<DoorLeaf> GetByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public async Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId) {
        var predefinedCache = await CheckPredefinedUpdateAndGetCache(vendorId);
        // There is no API fallback here: an id missing from the predefined list yields null.
        return predefinedCache.FirstOrDefault(dl => dl.Id == id);
    }

    public Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public async Task DeleteByIdAsync(string id, string vendorId) {
        // Deletes on the server first, then refreshes the cached user list for that vendor.
        await _doorLeavesService.DeleteByIdAsync(id, vendorId);
        await CheckUserUpdateAndGetCache(vendorId);
    }

    public Task DeleteByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken) {
        throw new NotImplementedException();
    }

    public Task<DoorLeaf> GetPredefined2Async(string id) {
        // Passes straight through to the API, bypassing both cached lists.
        return _doorLeavesService.GetPredefined2Async(id);
    }

    public Task<DoorLeaf> GetPredefined2Async(string id, System.Threading.CancellationToken cancellationToken) {
        return _doorLeavesService.GetPredefined2Async(id, cancellationToken);
    }
}
