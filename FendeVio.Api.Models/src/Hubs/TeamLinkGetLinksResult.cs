/*
 * Result that returns the list of team links, set once through the constructor or an initializer.
 */
using FendeVio.Models.Teams;

namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkGetLinksResult : SignalRInvokeResult
{
    #region Constructors

    public TeamLinkGetLinksResult(List<TeamLink> links)
    {
        Links = links;
    }

    #endregion

    #region Result Properties

    public List<TeamLink> Links { get; init; }

    #endregion
}
