/*
 * Declares asynchronous team-link operations: sending, accepting, cancelling and declining
 * invites, revoking links, and reading invites, links and a link code. Each write operation pairs
 * its own request type with its own result type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models.Hubs;
using FendeVio.Models.Teams;

namespace FendeVio.Data.Services.SignalR
{
    public interface ITeamLinkService
    {
        Task<TeamLinkSendInviteResult> SendInvite(TeamLinkSendInviteRequest teamLinkInviteRequest);
        Task<TeamLinkAcceptInviteResult> AcceptInvite(TeamLinkAcceptInviteRequest teamLinkAcceptInviteRequest);
        Task<TeamLinkCancelInviteResult> CancelInvite(TeamLinkCancelInviteRequest teamLinkCancelInviteRequest);
        Task<TeamLinkDeclineInviteResult> DeclineInvite(TeamLinkDeclineInviteRequest teamLinkDeclineInviteRequest);
        /// <summary>
        /// These three read methods may yield null rather than a list or code.
        /// </summary>
        Task<List<TeamLinkInvite>?> GetInvites();
        Task<TeamLinkCode?> GetLinkCode();
        Task<List<TeamLink>?> GetLinks();
        Task<TeamLinkRevokeResult> RevokeLink(TeamLinkRevokeRequest teamLinkRevokeRequest);       
    }
}
