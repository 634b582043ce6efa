/*
 * Carries the team link code for sending an invite; read-only after construction.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkSendInviteRequest(string teamLinkCode)
{
	public string TeamLinkCode { get; } = teamLinkCode;
}
