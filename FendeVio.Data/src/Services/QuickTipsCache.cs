/*
 * Wraps a QuickTipsService built from the given base URL and client, and keeps the list of all
 * quick tips in memory after the first read. Reads fill the field once and then return copies of
 * it. Writes go straight to the service. ClearCache sets the field back to null, so the next read
 * fetches again.
 */
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

public class QuickTipsCache : IQuickTipsService
{
	private readonly QuickTipsService _quickTips;
	private List<QuickTip>? _cachedQuickTips;

	public QuickTipsCache(string baseUrl, HttpClient client)
	{
		_quickTips = new QuickTipsService(baseUrl, client);
	}

	public async Task CreateAsync(QuickTip quickTipPost) => await _quickTips.CreateAsync(quickTipPost);

	public async Task DeleteAsync(QuickTip qt) => await _quickTips.DeleteAsync(qt);

	public async Task<List<QuickTip>> GetAllAsync()
	{
		// Check cache first
		if (_cachedQuickTips == null)
		{
			_cachedQuickTips = await _quickTips.GetAllAsync();
		}

		// The spread builds a new list on each call, so a caller that adds or removes items does
		// not change the cached list; the tip objects themselves are shared.
		return [.. _cachedQuickTips];
	}

	public void ClearCache()
	{
		_cachedQuickTips = null;
	}

	public async Task<List<QuickTip>> GetAllAsync(CancellationToken cancellationToken)
	{
		// Check cache first
		if (_cachedQuickTips == null)
		{
			_cachedQuickTips = await _quickTips.GetAllAsync(cancellationToken);
		}

		return [.. _cachedQuickTips];
	}

	public async Task UpdateAsync(QuickTip quickTipPost) => await _quickTips.UpdateAsync(quickTipPost);

	public async Task CreateAsync(QuickTip quickTipPost, CancellationToken cancellationToken) => await _quickTips.CreateAsync(quickTipPost, cancellationToken);

	public async Task UpdateAsync(QuickTip quickTipPost, CancellationToken cancellationToken) => await _quickTips.UpdateAsync(quickTipPost, cancellationToken);

	public async Task DeleteAsync(QuickTip qt, CancellationToken cancellationToken) => await _quickTips.DeleteAsync(qt, cancellationToken);
}
