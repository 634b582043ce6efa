/*
 * Declares the team-link calls a client can invoke. Each call returns its own result type, and
 * three of them take a request object.
 */
using FendeVio.Api.Models.Hubs;

namespace FendeVio.Api.SignalR.Clients;

public interface ITeamLinkHub
{
    public Task<TeamLinkSendInviteResult> SendInvite(TeamLinkSendInviteRequest teamLinkInviteRequest);

    public Task<TeamLinkDeclineInviteResult> DeclineInvite(TeamLinkDeclineInviteRequest teamLinkDeclineInviteRequest);

    public Task<TeamLinkAcceptInviteResult> AcceptInvite(TeamLinkAcceptInviteRequest teamLinkAcceptInviteRequest);

    /// <summary>
    /// Takes no arguments, so the result depends on which caller invokes it.
    /// </summary>
    public Task<TeamLinkGetInvitesResult> GetInvites();

    public Task<TeamLinkGetLinkCodeResult> GetLinkCode();

    public Task<TeamLinkGetLinksResult> GetLinks();
}
