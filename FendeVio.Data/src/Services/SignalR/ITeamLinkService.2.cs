/*
 * Declares an asynchronous contract for team link invites and links: the four invite operations
 * and the revoke each take a request object and return a matching result type, while three
 * parameterless getters return invites, a link code or links.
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
        /// No parameters are taken, so which invites are returned is left entirely to the
        /// implementation.
        /// </summary>
        Task<List<TeamLinkInvite>> GetInvites();
        Task<TeamLinkCode> GetLinkCode();
        Task<List<TeamLink>> GetLinks();
        Task<TeamLinkRevokeResult> RevokeLink(TeamLinkRevokeRequest teamLinkRevokeRequest);
    }
}
