/*
 * Keeps the pins returned by GetByUserAsync in an in-memory list in front of a UserPinsService.
 * Every read, and also CreateAsync and DeleteByObjectIdAsync, first loads the list when it is
 * null; later calls answer from the list and keep it in step with their server calls. ClearCache
 * sets it to null so that the next call loads again.
 */
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

public class UserPinsCacheClient : IUserPinsService
{
	public const string USER_PINS_COLLECTION_NAME = "UserPins";

	public List<UserPin>? UserPinsCache { get; set; }

	private readonly UserPinsService _userPinsService;

	public UserPinsCacheClient(string baseUrl, HttpClient client)
	{
		_userPinsService = new UserPinsService(baseUrl, client);
	}

	public void ClearCache()
	{
		UserPinsCache = null;
	}

	public async Task<UserPin> CreateAsync(UserPin userPin)
	{
		// Loading first means the new pin is appended to the full list, rather than to a list that
		// holds only this pin.
		if (UserPinsCache is null)
		{
			UserPinsCache = await _userPinsService.GetByUserAsync();
		}

		// The pin is cached after the server call returns. The cache keeps the pin the server
		// returns, not the argument.
		var createdPin = await _userPinsService.CreateAsync(userPin);
		UserPinsCache.Add(createdPin);
		return createdPin;
	}

	public async Task DeleteByObjectIdAsync(string objectId)
	{
		if (UserPinsCache is null)
		{
			UserPinsCache = await _userPinsService.GetByUserAsync();
		}

		var itemToDelete = UserPinsCache.FirstOrDefault(p => p.ObjectId == objectId);

		// A pin missing from the list is not deleted on the server, and the call does nothing. The
		// server call runs before removal, so if it throws, the cache still holds the pin.
		if (itemToDelete is not null)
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
		return await GetCache();
	}

	public async Task<List<UserPin>> GetCache(GridCategory? gridCategory = null)
	{
		if (UserPinsCache is null)
		{
			UserPinsCache = await _userPinsService.GetByUserAsync();
		}

		// With a category, only matching pins are copied: three pins of which one has that
		// category give a one-item list. Without a category, the whole list is copied.
		return (gridCategory.HasValue)
			? [.. UserPinsCache.Where(p => p.Category == gridCategory.Value)]
			: [.. UserPinsCache];
	}

	public async Task<UserPin?> GetByObjectIdAsync(string objectId)
	{
		if (UserPinsCache is null)
		{
			UserPinsCache = await _userPinsService.GetByUserAsync();
		}

		return UserPinsCache.FirstOrDefault(p => p.ObjectId == objectId);
	}

	public async Task DeleteAsync(string pinId)
	{
		await _userPinsService.DeleteAsync(pinId);
		// The null check means an unloaded cache stays unloaded; nothing is fetched just to remove
		// a pin.
		UserPinsCache?.RemoveAll(p => p.Id == pinId);
	}

	// The overloads with a token go through the cache like the ones above.
	public Task<UserPin> CreateAsync(UserPin userPin, CancellationToken cancellationToken) => CreateAsync(userPin);

	public Task<List<UserPin>> GetByCategoryAsync(GridCategory? gridCategory, CancellationToken cancellationToken) => GetByCategoryAsync(gridCategory);

	public Task DeleteAsync(string pinId, CancellationToken cancellationToken) => DeleteAsync(pinId);

	public Task DeleteByObjectIdAsync(string objectId, CancellationToken cancellationToken) => DeleteByObjectIdAsync(objectId);

	public Task<UserPin?> GetByObjectIdAsync(string objectId, CancellationToken cancellationToken) => GetByObjectIdAsync(objectId);

	public Task<List<UserPin>> GetByUserAsync(CancellationToken cancellationToken) => GetByUserAsync();
}
