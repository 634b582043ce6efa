/*
 * Identifies by id the invite to cancel; init-only and set by the constructor.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkCancelInviteRequest(string inviteId)
{
	public string InviteId { get; init; } = inviteId;
}
