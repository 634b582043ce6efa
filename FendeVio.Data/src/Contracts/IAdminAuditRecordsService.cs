using FendeVio.Models;

namespace FendeVio.Data.Contracts;

[System.CodeDom.Compiler.GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public interface IAdminAuditRecordsService
{
	Task<List<AuditRecordListItem>> GetAsync(string? entityId, string? collectionName, int? take, DateTime? beforeTimestamp, string? beforeId, bool? includeOlder);

	Task<List<AuditRecordListItem>> GetAsync(string? entityId, string? collectionName, int? take, DateTime? beforeTimestamp, string? beforeId, bool? includeOlder, CancellationToken cancellationToken);

	Task<AuditRecordFeed> GetFeedAsync(
		int? take,
		DateTime? beforeTimestamp,
		string? beforeId,
		DateTime? since,
		DateTime? until,
		string? collectionName,
		string? entityId);

	Task<AuditRecordFeed> GetFeedAsync(
		int? take,
		DateTime? beforeTimestamp,
		string? beforeId,
		DateTime? since,
		DateTime? until,
		string? collectionName,
		string? entityId,
		CancellationToken cancellationToken);
}
