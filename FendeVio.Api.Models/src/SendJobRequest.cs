/*
 * Job id and recipient team id come from the constructor, the recipientId parameter filling
 * RecipientTeamId; Notes is optional.
 */
namespace FendeVio.Api.Models;

public class SendJobRequest(string jobId, string recipientId)
{
	public string JobId { get; init; } = jobId;
	public string RecipientTeamId { get; init; } = recipientId;
	public string? Notes { get; init; }
}
