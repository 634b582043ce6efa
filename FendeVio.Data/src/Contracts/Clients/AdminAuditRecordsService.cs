using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class AdminAuditRecordsService : ApiServiceBase, IAdminAuditRecordsService
{
    public AdminAuditRecordsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<AuditRecordListItem>> GetAsync(string? entityId, string? collectionName, int? take, DateTime? beforeTimestamp, string? beforeId, bool? includeOlder) => GetAsync(entityId, collectionName, take, beforeTimestamp, beforeId, includeOlder, CancellationToken.None);
    public Task<List<AuditRecordListItem>> GetAsync(string? entityId, string? collectionName, int? take, DateTime? beforeTimestamp, string? beforeId, bool? includeOlder, CancellationToken cancellationToken) => Get<List<AuditRecordListItem>>("api/AdminAuditRecords/Get", cancellationToken, ("entityId", entityId), ("collectionName", collectionName), ("take", take), ("beforeTimestamp", beforeTimestamp), ("beforeId", beforeId), ("includeOlder", includeOlder));
    public Task<AuditRecordFeed> GetFeedAsync(int? take, DateTime? beforeTimestamp, string? beforeId, DateTime? since, DateTime? until, string? collectionName, string? entityId) => GetFeedAsync(take, beforeTimestamp, beforeId, since, until, collectionName, entityId, CancellationToken.None);
    public Task<AuditRecordFeed> GetFeedAsync(int? take, DateTime? beforeTimestamp, string? beforeId, DateTime? since, DateTime? until, string? collectionName, string? entityId, CancellationToken cancellationToken) => Get<AuditRecordFeed>("api/AdminAuditRecords/GetFeed", cancellationToken, ("take", take), ("beforeTimestamp", beforeTimestamp), ("beforeId", beforeId), ("since", since), ("until", until), ("collectionName", collectionName), ("entityId", entityId));
}
