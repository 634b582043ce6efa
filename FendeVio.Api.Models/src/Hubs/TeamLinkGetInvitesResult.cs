/*
 * Result that returns the list of team-link invites, set once through the constructor or an
 * initializer.
 */
using FendeVio.Models.Teams;

namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkGetInvitesResult : SignalRInvokeResult
{
    #region Constructors

    public TeamLinkGetInvitesResult(List<TeamLinkInvite> invites)
    {
        Invites = invites;
    }

    #endregion

    #region Result Properties

    public List<TeamLinkInvite> Invites { get; init; }

    #endregion
}
