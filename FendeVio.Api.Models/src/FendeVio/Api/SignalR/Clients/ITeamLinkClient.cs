/*
 * Declares the callbacks a server can push to a team-link client when invites or links are added
 * or removed.
 */
using FendeVio.Models.Teams;

namespace FendeVio.Api.SignalR.Clients;

public interface ITeamLinkClient
{
    public Task InviteAdded(TeamLinkInvite invite);

    public Task InviteRemoved(string id);

    public Task TeamLinkAdded(TeamLink teamLink);

    public Task TeamLinkRemoved(string id);
}
