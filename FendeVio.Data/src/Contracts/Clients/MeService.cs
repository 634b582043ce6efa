/*
 * Fetches a MePermissionsResponse from the Me route with one inherited Get call, taking no
 * arguments beyond the optional cancellation token offered by the overload pair.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class MeService : ApiServiceBase, IMeService
{
    public MeService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<MePermissionsResponse> GetPermissionsAsync() => GetPermissionsAsync(CancellationToken.None);
    public Task<MePermissionsResponse> GetPermissionsAsync(CancellationToken cancellationToken) => Get<MePermissionsResponse>("api/Me/GetPermissions", cancellationToken);
}
