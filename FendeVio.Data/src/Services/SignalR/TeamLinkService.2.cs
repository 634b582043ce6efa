/*
 * Client side of the team link features, sending each request over a caller-supplied SignalR
 * HubConnection by calling a hub method by name and awaiting its typed reply. Methods that act on
 * an invite or a link return the hub's result object as is, leaving the caller to check it. The
 * three getters for invites, the link code and links instead unwrap the result and turn a reported
 * failure into an exception. The connection is held as given; nothing here creates or starts it.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using FendeVio.Api.Models.Hubs;
using FendeVio.Models;
using FendeVio.Models.Teams;

namespace FendeVio.Data.Services.SignalR
{
    public class TeamLinkService : ITeamLinkService
    {
        private readonly HubConnection _hubConnection;

        public TeamLinkService(HubConnection hubConnection) 
        {
            _hubConnection = hubConnection;
        }

        public async Task<TeamLinkSendInviteResult> SendInvite(TeamLinkSendInviteRequest teamLinkInviteRequest)
        {
            // The string must match the server hub method name, and InvokeAsync deserializes the
            // reply into the given result type.
            return await _hubConnection.InvokeAsync<TeamLinkSendInviteResult>("TeamLinkSendInvite", teamLinkInviteRequest);
        }

        public async Task<TeamLinkAcceptInviteResult> AcceptInvite(TeamLinkAcceptInviteRequest teamLinkAcceptInviteRequest)
        {
            return await _hubConnection.InvokeAsync<TeamLinkAcceptInviteResult>("TeamLinkAcceptInvite", teamLinkAcceptInviteRequest);
        }

        public async Task<TeamLinkDeclineInviteResult> DeclineInvite(TeamLinkDeclineInviteRequest teamLinkDeclineInviteRequest)
        {
            return await _hubConnection.InvokeAsync<TeamLinkDeclineInviteResult>("TeamLinkDeclineInvite", teamLinkDeclineInviteRequest);
        }

        public async Task<TeamLinkCancelInviteResult> CancelInvite(TeamLinkCancelInviteRequest teamLinkDeclineInviteRequest)
        {
            return await _hubConnection.InvokeAsync<TeamLinkCancelInviteResult>("TeamLinkCancelInvite", teamLinkDeclineInviteRequest);
        }

        /// <summary>
        /// Throws a plain Exception carrying Error.Detail only when Success is false; otherwise the
        /// Invites list is returned as received.
        /// </summary>
        public async Task<List<TeamLinkInvite>> GetInvites()
        {
            TeamLinkGetInvitesResult results = await _hubConnection.InvokeAsync<TeamLinkGetInvitesResult>("TeamLinkGetInvites");

            if (results.Success == false)
            {
                throw new Exception(results.Error.Detail);
            }
            else
            {
                return results.Invites;
            }
        }

        public async Task<TeamLinkCode> GetLinkCode()
        {
            TeamLinkGetLinkCodeResult results = await _hubConnection.InvokeAsync<TeamLinkGetLinkCodeResult>("TeamLinkGetLinkCode");

            if (results.Success == false)
            {
                throw new Exception(results.Error.Detail);
            }
            else
            {
                return results.Code;
            }
        }

        public async Task<List<TeamLink>> GetLinks()
        {
            TeamLinkGetLinksResult results = await _hubConnection.InvokeAsync<TeamLinkGetLinksResult>("TeamLinkGetLinks");

            if (results.Success == false)
            {
                throw new Exception(results.Error.Detail);
            }
            else
            {
                return results.Links;
            }
        }

        /// <summary>
        /// Like the invite actions, a failed revoke comes back inside the result rather than as an
        /// exception.
        /// </summary>
        public async Task<TeamLinkRevokeResult> RevokeLink(TeamLinkRevokeRequest teamLinkRevokeRequest)
        {
            return await _hubConnection.InvokeAsync<TeamLinkRevokeResult>("TeamLinkRevokeLink", teamLinkRevokeRequest);
        }
    }
}
