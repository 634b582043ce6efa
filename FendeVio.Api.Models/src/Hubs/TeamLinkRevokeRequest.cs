/*
 * Request that names the team link to revoke by its id, set once at construction.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkRevokeRequest
{
    #region Constructors

    public TeamLinkRevokeRequest(string teamLinkId)
    {
        TeamLinkId = teamLinkId;
    }

    #endregion

    #region Properties

    public string TeamLinkId { get; init; }

    #endregion
}
