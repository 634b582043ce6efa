/*
 * Keeps the current user's pins in memory. They are loaded in one call to
 * UserPinsService.GetByUserAsync the first time any method needs them, and kept until ClearCache
 * sets the list back to null. Creates and deletes go to the server first and then apply the same
 * change to the cached list, so reads after the first load are served locally without another
 * request.
 */
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public class UserPinsCacheClient : IUserPinsService
    {
        private readonly UserPinsService _userPinsService;

        public const string USER_PINS_COLLECTION_NAME = "UserPins";

        /// <summary>
        /// Null means not loaded yet; an empty list means loaded with no pins.
        /// </summary>
        public List<UserPin>? UserPinsCache { get; set; }

        public UserPinsCacheClient(string baseUrl, HttpClient client)
        {
            _userPinsService = new UserPinsService(baseUrl, client);
        }

        public void ClearCache()
        {
            UserPinsCache = null;
        }

        /// <summary>
        /// The cache is filled before the create, so the pin appended below is not already present
        /// in a list fetched afterwards.
        /// </summary>
        public async Task<UserPin> CreateAsync(UserPin userPin)
        {
            if (UserPinsCache == null)
            {
                UserPinsCache = await _userPinsService.GetByUserAsync();
            }

            // The pin goes into the cache after the server call, as the server returns it.
            var createdPin = await _userPinsService.CreateAsync(userPin);
            this.UserPinsCache.Add(createdPin);

            return createdPin;
        }

        public async Task DeleteByObjectIdAsync(string objectId)
        {
            if (UserPinsCache == null)
            {
                UserPinsCache = await _userPinsService.GetByUserAsync();
            }

            // Only a pin found in the cache is deleted on the server; an objectId missing from the
            // cached list makes this return without any request.
            var itemToDelete = UserPinsCache.FirstOrDefault(p => p.ObjectId == objectId);

            if (itemToDelete != null)
            {
                await _userPinsService.DeleteByObjectIdAsync(objectId);
                UserPinsCache.Remove(itemToDelete);
            }
        }

        public async Task<List<UserPin>> GetByCategoryAsync(GridCategory? gridCategory)
        {
            return await GetCache(gridCategory);
        }

        public async Task<List<UserPin>> GetByUserAsync()
        {
            return await GetCache(null);
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without altering the cache,
        /// though the UserPin objects themselves are shared; a null category returns every pin.
        /// </summary>
        public async Task<List<UserPin>> GetCache(GridCategory? gridCategory = null)
        {
            if (UserPinsCache == null)
            {
                UserPinsCache = await _userPinsService.GetByUserAsync();
            }

            if (gridCategory != null)
            {
                return UserPinsCache.Where(p => p.Category == gridCategory).ToList();
            }
            else
            {
                return UserPinsCache.ToList();
            }
        }

        public async Task<UserPin?> GetByObjectIdAsync(string objectId)
        {
            if (UserPinsCache == null)
            {
                UserPinsCache = await _userPinsService.GetByUserAsync();
            }

            return UserPinsCache.FirstOrDefault(p => p.ObjectId == objectId);
        }
    }
}
