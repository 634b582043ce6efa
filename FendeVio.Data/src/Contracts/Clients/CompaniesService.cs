/*
 * Read-only client for company data: one company by id, all companies, and associated team
 * accounts. Each is a single inherited Get under api/Companies, with CancellationToken.None for
 * tokenless overloads.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class CompaniesService : ApiServiceBase, ICompaniesService
{
    public CompaniesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<Company> GetCompanyAsync(string companyId) => GetCompanyAsync(companyId, CancellationToken.None);
    /// <summary>
    /// The company id goes as the companyId query pair.
    /// </summary>
    public Task<Company> GetCompanyAsync(string companyId, CancellationToken cancellationToken) => Get<Company>("api/Companies/GetCompany", cancellationToken, ("companyId", companyId));
    public Task<List<Company>> GetCompaniesAsync() => GetCompaniesAsync(CancellationToken.None);
    public Task<List<Company>> GetCompaniesAsync(CancellationToken cancellationToken) => Get<List<Company>>("api/Companies/GetCompanies", cancellationToken);
    public Task<List<TeamAccount>> GetAssociatedTeamAccountsAsync() => GetAssociatedTeamAccountsAsync(CancellationToken.None);
    /// <summary>
    /// Sends no query pairs, so the request carries only the route.
    /// </summary>
    public Task<List<TeamAccount>> GetAssociatedTeamAccountsAsync(CancellationToken cancellationToken) => Get<List<TeamAccount>>("api/Companies/GetAssociatedTeamAccounts", cancellationToken);
}
