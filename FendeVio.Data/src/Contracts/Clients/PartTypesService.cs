using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class PartTypesService : ApiServiceBase, IPartTypesService
{
    public PartTypesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<string>> GetAsync() => GetAsync(CancellationToken.None);
    public Task<List<string>> GetAsync(CancellationToken cancellationToken) => Get<List<string>>("api/PartTypes/Get", cancellationToken);
    public Task CreateAsync(List<string> types) => CreateAsync(types, CancellationToken.None);
    public Task CreateAsync(List<string> types, CancellationToken cancellationToken) => Post("api/PartTypes/Create", types, cancellationToken);
    public Task UpdateAsync(List<string> types) => UpdateAsync(types, CancellationToken.None);
    public Task UpdateAsync(List<string> types, CancellationToken cancellationToken) => Put("api/PartTypes/Update", types, cancellationToken);
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/PartTypes/Delete", null, cancellationToken, ("id", id));

    /// <summary>
    /// The part types every dataset has ("Extrusion" and "Stock"); they are not stored with the
    /// dataset's own types and can't be renamed or deleted.
    /// </summary>
    public IReadOnlyList<string> StandardPartTypes { get; } = ["Extrusion", "Stock"];

    /// <summary>
    /// The standard part types followed by the dataset's own, without repeats.
    /// </summary>
    public async Task<List<string>> GetStandardAndDatasetPartTypesAsync() => [.. StandardPartTypes.Union(await GetAsync(), StringComparer.OrdinalIgnoreCase)];
}
