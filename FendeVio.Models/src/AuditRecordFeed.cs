/*
 * One page of audit list items for a time window ending at Until; HasMore flags further records,
 * and Records starts empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendeVio.Models;

public class AuditRecordFeed
{
    public DateTime Until { get; set; }
    public DateTime? Since { get; set; }
    public bool HasMore { get; set; }
    public List<AuditRecordListItem> Records { get; set; } = new();

    public AuditRecordFeed()
    {

    }
}
