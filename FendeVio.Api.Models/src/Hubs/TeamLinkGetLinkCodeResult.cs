/*
 * Result that returns a single team-link code, set once through the constructor or an initializer.
 */
using FendeVio.Models.Teams;

namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkGetLinkCodeResult : SignalRInvokeResult
{
    #region Constructors

    public TeamLinkGetLinkCodeResult(TeamLinkCode code)
    {
        Code = code;
    }

    #endregion

    #region Result Properties

    public TeamLinkCode Code { get; init; }

    #endregion
}
