/*
 * Caches door leaves per vendor in front of a remote service. It keeps a user list and a
 * predefined list, each paired with the latest-update marker it was fetched under. Reads ask the
 * latest-updates service for the current marker and refetch the whole list only when its
 * LastUpdated or vendor differs from the stored one. Otherwise they return deep copies of the
 * cached items. Writes go to the service first and then run the same check, and ClearCache drops
 * both lists and markers to force fresh fetches.
 */
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public partial class DoorLeavesCacheClient : IDoorLeavesService
    {
        private readonly DoorLeavesService _doorLeavesService;
        private readonly LatestUpdatesService _latestUpdatesService;
        /// <summary>
        /// Collection names passed to the latest-updates service to find, or create, the marker for
        /// each list.
        /// </summary>
        public const string USER_DOOR_LEAVES_COLLECTION_NAME = "DoorLeaves";
        public const string PREDEFINED_DOOR_LEAVES_COLLECTION_NAME = "PredefinedDoorLeaves";

        /// <summary>
        /// Markers the current caches were fetched under; null means the matching list is reloaded
        /// on the next read.
        /// </summary>
        public Update UserUpdate { get; set; }
        public Update PredefinedUpdate { get; set; }

        private IReadOnlyList<DoorLeaf> UserCache { get; set; }
        private IReadOnlyList<DoorLeaf> PredefinedCache { get; set; }

        /// <summary>
        /// Both inner services are built on the same base URL and HttpClient.
        /// </summary>
        public DoorLeavesCacheClient(string baseUrl, HttpClient client)
        {
            _doorLeavesService = new DoorLeavesService(baseUrl, client);
            _latestUpdatesService = new LatestUpdatesService(baseUrl, client);
        }

        public void ClearCache()
        {
            UserUpdate = null;
            PredefinedUpdate = null;
            UserCache = null;
            PredefinedCache = null;
        }

        private async Task<List<DoorLeaf>> CheckUserUpdateAndGetCache(string userVendorId)
        {

            var update = await GetLatestUpdate(userVendorId);

            // No stored marker yet (first call, after ClearCache or after GetByIdAsync cleared
            // it), so adopt the fresh one and load the list. Vendor is not checked here; a vendor
            // change is caught by the comparison below.
            if (UserUpdate == null || UserUpdate?.CollectionName == null)
            {
                UserUpdate = update;
                UserCache = await _doorLeavesService.GetAllByVendorIdAsync(userVendorId);
            }

            if (update != null)
            {
                // Same timestamp and vendor means the cache is current, and copies are returned so
                // callers can edit items without touching it. Example: the stored marker is for
                // vendor A and the call is for vendor B with an equal timestamp, so the vendor
                // differs and the list is refetched.
                if (update.LastUpdated == UserUpdate.LastUpdated && UserUpdate.VendorId == userVendorId)
                {
                    return UserCache.Select(i => i.DeepCopy()).ToList();
                }
                UserCache = await _doorLeavesService.GetAllByVendorIdAsync(userVendorId);
                UserUpdate = update;
            }

            return UserCache.Select(i => i.DeepCopy()).ToList() ?? throw new Exception("Unset cache was not expected.");
        }

        private async Task<Update> GetLatestUpdate(string userVendorId)
        {
            Update update = null;

            try
            {
                update = await _latestUpdatesService.GetLatestUpdateAsync(USER_DOOR_LEAVES_COLLECTION_NAME, userVendorId);
            }
            catch (ApiException ex)
            {
                // A 204 means no marker exists and leaves update null; every other API error
                // propagates to the caller.
                if (ex.StatusCode != 204)
                {
                    throw;
                }
            }

            // This shouldn't happen, but just in case, create a new update
            if (update == null)
            {
                update = await _latestUpdatesService.CreateAsync(userVendorId, USER_DOOR_LEAVES_COLLECTION_NAME);
            }

            return update;
        }

        /// <summary>
        /// Unlike the user collection, no marker is created here, so this may return null. In that
        /// case the predefined cache is kept as last fetched for the same parent vendor.
        /// </summary>
        private async Task<Update> GetLatestPredefinedUpdate(string parentVendorId)
        {
            Update update = null;

            try
            {
                update = await _latestUpdatesService.GetLatestPredefinedUpdateAsync(PREDEFINED_DOOR_LEAVES_COLLECTION_NAME, parentVendorId);
            }
            catch (ApiException ex)
            {
                if (ex.StatusCode != 204)
                {
                    throw;
                }
            }

            return update;
        }

        private async Task<List<DoorLeaf>> CheckPredefinedUpdateAndGetCache(string parentVendorId)
        {
            var update = await GetLatestPredefinedUpdate(parentVendorId);

            // Unlike the user check, a vendor change also triggers the reload here, replacing a
            // list fetched for another parent vendor.
            if (PredefinedUpdate == null || PredefinedUpdate?.CollectionName == null || PredefinedUpdate.VendorId != parentVendorId)
            {
                PredefinedUpdate = update;
                PredefinedCache = await _doorLeavesService.GetAllPredefinedByVendorIdAsync(parentVendorId);
            }

            // A null marker skips the timestamp comparison and returns the list as it stands.
            if (update != null)
            {
                if (update.LastUpdated == PredefinedUpdate.LastUpdated && PredefinedUpdate.VendorId == parentVendorId)
                {
                    return PredefinedCache.Select(i => i.DeepCopy()).ToList();
                }
                PredefinedUpdate = update;
                PredefinedCache = await _doorLeavesService.GetAllPredefinedByVendorIdAsync(parentVendorId);
            }

            return PredefinedCache.Select(i => i.DeepCopy()).ToList() ?? throw new Exception("Unset cache was not expected.");
        }

        public new async Task<DoorLeaf> CreateAsync(CreateDoorLeafRequest createDoorLeafRequest)
        {
            var output = await _doorLeavesService.CreateAsync(createDoorLeafRequest);
            // The write goes first so the marker check that follows runs after the change and can
            // reload the cached list if the marker moved.
            await CheckUserUpdateAndGetCache(createDoorLeafRequest.VendorId);
            return output;
        }

        public async Task<List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId)
        {
            return await CheckUserUpdateAndGetCache(vendorId);
        }

        public async Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId)
        {
            return await CheckPredefinedUpdateAndGetCache(vendorId);
        }

        public async new Task<DoorLeaf> UpdateAsync(DoorLeaf doc)
        {
            var output = await _doorLeavesService.UpdateAsync(doc);
            await CheckUserUpdateAndGetCache(doc.VendorId);
            return output;
        }

        public async new Task<DoorLeaf> GetByIdAsync(string id, string vendorId)
        {
            var cache = await CheckUserUpdateAndGetCache(vendorId);

            // Searches the fresh copies, so a hit can be returned directly to the caller.
            var d = cache.FirstOrDefault(d => d.Id == id);

            if (d != null)
            {
                return d;
            }
            else
            {
                var output = await _doorLeavesService.GetByIdAsync(id, vendorId);
                if (output != null)
                {
                    // An id missing from the cache but found on the server means the cached list
                    // is behind; clearing the marker forces a full reload on the next read.
                    UserUpdate = null;
                }
                return output;
            }
        }

        public async Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId)
        {
            var cache = await CheckPredefinedUpdateAndGetCache(vendorId);

            // Returns null when the id is not in the predefined list; unlike GetByIdAsync there is
            // no server fallback.
            return cache.FirstOrDefault(dl => dl.Id == id);
        }

        public async new Task DeleteByIdAsync(string id, string vendorId)
        {
            await _doorLeavesService.DeleteByIdAsync(id, vendorId);
            // Same write-then-refresh order as CreateAsync and UpdateAsync.
            await CheckUserUpdateAndGetCache(vendorId);
        }
    }
}
