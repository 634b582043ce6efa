/*
 * Identifies by id the invite to decline; init-only and set by the constructor.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkDeclineInviteRequest(string inviteId)
{
	public string InviteId { get; init; } = inviteId;
}
