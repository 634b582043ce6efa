namespace FendeVio.Api.Models.Hubs;

/// <summary>
/// Accept a TeamLinkInvite.
/// </summary>
public sealed class TeamLinkAcceptInviteRequest(string inviteId)
{
	/// <summary>
	/// Identifies the invite to accept.
	/// </summary>
	public string InviteId { get; init; } = inviteId;
}
