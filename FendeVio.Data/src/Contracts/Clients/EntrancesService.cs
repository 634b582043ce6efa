/*
 * Client for entrances under api/Entrances. It creates from a request object, updates a full
 * entrance, lists by vendor in three route variants, and gets, deletes or gets predefined by id
 * alone. Every tokenless overload forwards CancellationToken.None, and each working overload is
 * one inherited Get, Post, Put or Delete call.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class EntrancesService : ApiServiceBase, IEntrancesService
{
    public EntrancesService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<Entrance> CreateAsync(CreateEntranceRequest createEntranceRequest) => CreateAsync(createEntranceRequest, CancellationToken.None);
    /// <summary>
    /// Posts the request type and reads back an Entrance.
    /// </summary>
    public Task<Entrance> CreateAsync(CreateEntranceRequest createEntranceRequest, CancellationToken cancellationToken) => Post<Entrance>("api/Entrances/Create", createEntranceRequest, cancellationToken);
    public Task<Entrance> UpdateAsync(Entrance doc) => UpdateAsync(doc, CancellationToken.None);
    /// <summary>
    /// The entrance is sent whole as the PUT body, with no id pair, and the updated entrance is the
    /// result.
    /// </summary>
    public Task<Entrance> UpdateAsync(Entrance doc, CancellationToken cancellationToken) => Put<Entrance>("api/Entrances/Update", doc, cancellationToken);
    public Task<List<Entrance>> GetAllByVendorIdAsync(string vendorId) => GetAllByVendorIdAsync(vendorId, CancellationToken.None);
    /// <summary>
    /// This, GetAllAsync and GetAllPredefinedByVendorIdAsync all send only the vendorId pair and
    /// yield List&lt;Entrance&gt;; they differ by route alone.
    /// </summary>
    public Task<List<Entrance>> GetAllByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Entrance>>("api/Entrances/GetAllByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<List<Entrance>> GetAllAsync(string vendorId) => GetAllAsync(vendorId, CancellationToken.None);
    public Task<List<Entrance>> GetAllAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Entrance>>("api/Entrances/GetAll", cancellationToken, ("vendorId", vendorId));
    public Task<List<Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId) => GetAllPredefinedByVendorIdAsync(vendorId, CancellationToken.None);
    public Task<List<Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId, CancellationToken cancellationToken) => Get<List<Entrance>>("api/Entrances/GetAllPredefinedByVendorId", cancellationToken, ("vendorId", vendorId));
    public Task<Entrance> GetAsync(string id) => GetAsync(id, CancellationToken.None);
    public Task<Entrance> GetAsync(string id, CancellationToken cancellationToken) => Get<Entrance>("api/Entrances/Get", cancellationToken, ("id", id));
    public Task DeleteAsync(string id) => DeleteAsync(id, CancellationToken.None);
    /// <summary>
    /// Null body; the id query pair selects the entrance.
    /// </summary>
    public Task DeleteAsync(string id, CancellationToken cancellationToken) => Delete("api/Entrances/Delete", null, cancellationToken, ("id", id));
    public Task<Entrance> GetPredefinedAsync(string id) => GetPredefinedAsync(id, CancellationToken.None);
    /// <summary>
    /// Unlike the door clients, the predefined lookup here takes only an id.
    /// </summary>
    public Task<Entrance> GetPredefinedAsync(string id, CancellationToken cancellationToken) => Get<Entrance>("api/Entrances/GetPredefined", cancellationToken, ("id", id));
}
