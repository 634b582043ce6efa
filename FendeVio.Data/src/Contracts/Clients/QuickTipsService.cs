/*
 * Lists, creates, updates and deletes QuickTip items through the base class helpers; only the list
 * call returns data. Each overload without a token passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class QuickTipsService : ApiServiceBase, IQuickTipsService
{
    public QuickTipsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<QuickTip>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<QuickTip>> GetAllAsync(CancellationToken cancellationToken) => Get<List<QuickTip>>("api/QuickTips/GetAll", cancellationToken);
    public Task CreateAsync(QuickTip quickTipPost) => CreateAsync(quickTipPost, CancellationToken.None);
    public Task CreateAsync(QuickTip quickTipPost, CancellationToken cancellationToken) => Post("api/QuickTips/Create", quickTipPost, cancellationToken);
    public Task UpdateAsync(QuickTip quickTipPost) => UpdateAsync(quickTipPost, CancellationToken.None);
    public Task UpdateAsync(QuickTip quickTipPost, CancellationToken cancellationToken) => Put("api/QuickTips/Update", quickTipPost, cancellationToken);
    public Task DeleteAsync(QuickTip qt) => DeleteAsync(qt, CancellationToken.None);
    /// <summary>
    /// The QuickTip object itself is the body of the delete request, and no id pair is sent.
    /// </summary>
    public Task DeleteAsync(QuickTip qt, CancellationToken cancellationToken) => Delete("api/QuickTips/Delete", qt, cancellationToken);
}
