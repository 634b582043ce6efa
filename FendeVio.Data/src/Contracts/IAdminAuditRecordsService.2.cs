using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.StaticFiles;
using System.CodeDom.Compiler;
using System.Text.Json;
using System.Web;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
#pragma warning disable 108
#pragma warning disable 114
#pragma warning disable 472
#pragma warning disable 612
#pragma warning disable 1573
#pragma warning disable 1591
#pragma warning disable 8073
#pragma warning disable 3016
#pragma warning disable 8603
#pragma warning disable 8604
#pragma warning disable 8625
    [GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IAdminAuditRecordsService
    {
        /// <returns>OK</returns>
        Task<List<AuditRecordListItem>> GetAsync(string entityId, string collectionName, int? take, DateTime? beforeTimestamp, string beforeId, bool? includeOlder);

        /// <returns>OK</returns>
        Task<List<AuditRecordListItem>> GetAsync(string entityId, string collectionName, int? take, DateTime? beforeTimestamp, string beforeId, bool? includeOlder, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<AuditRecordFeed> GetFeedAsync(int? take, DateTime? beforeTimestamp, string beforeId, DateTime? since, DateTime? until, string collectionName, string entityId);

        /// <returns>OK</returns>
        Task<AuditRecordFeed> GetFeedAsync(int? take, DateTime? beforeTimestamp, string beforeId, DateTime? since, DateTime? until, string collectionName, string entityId, System.Threading.CancellationToken cancellationToken);
    }
}
