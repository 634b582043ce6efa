/*
 * Sends a UserFlagsVendorAccessRequest with one Put call and returns the list of
 * CatalogChangeSetData from the response. The overload without a token passes
 * CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class UserFlagsService : ApiServiceBase, IUserFlagsService
{
    public UserFlagsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<CatalogChangeSetData>> SetUserHasAccessedJobAsync(UserFlagsVendorAccessRequest request) => SetUserHasAccessedJobAsync(request, CancellationToken.None);
    public Task<List<CatalogChangeSetData>> SetUserHasAccessedJobAsync(UserFlagsVendorAccessRequest request, CancellationToken cancellationToken) => Put<List<CatalogChangeSetData>>("api/UserFlags/SetUserHasAccessedJob", request, cancellationToken);
}
