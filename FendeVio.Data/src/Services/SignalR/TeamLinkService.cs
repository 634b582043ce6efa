/*
 * Sends team link calls to a server hub over a SignalR connection passed in from outside, naming
 * each hub method by string. Invite, accept, decline, cancel and revoke return the server's result
 * object as received, so callers must check it themselves. The three Get methods unwrap their
 * result instead, throwing on failure and returning the payload on success. The connection must be
 * started before any call, since InvokeAsync needs a live connection.
 */
using Microsoft.AspNetCore.SignalR.Client;
using FendeVio.Api.Models.Hubs;
using FendeVio.Models.Teams;

namespace FendeVio.Data.Services.SignalR;

public class TeamLinkService : ITeamLinkService
{
	private readonly HubConnection _hubConnection;

	public TeamLinkService(HubConnection hubConnection)
	{
		_hubConnection = hubConnection;
	}

	public async Task<TeamLinkSendInviteResult> SendInvite(TeamLinkSendInviteRequest teamLinkInviteRequest)
	{
		// The string must match the hub method name on the server; a mismatch only shows up as a
		// failure at run time.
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

	public async Task<List<TeamLinkInvite>> GetInvites()
	{
		var getInvitesResult = await _hubConnection.InvokeAsync<TeamLinkGetInvitesResult>("TeamLinkGetInvites");
		// When Success is false, the server's Error.Detail becomes the message of a plain
		// Exception; when it is true, Invites is returned as is.
		return !getInvitesResult.Success
			? throw new Exception(getInvitesResult.Error!.Detail)
			: getInvitesResult.Invites!;
	}

	public async Task<TeamLinkCode> GetLinkCode()
	{
		var getLinkCodeResult = await _hubConnection.InvokeAsync<TeamLinkGetLinkCodeResult>("TeamLinkGetLinkCode");
		return !getLinkCodeResult.Success
			? throw new Exception(getLinkCodeResult.Error!.Detail)
			: getLinkCodeResult.Code!;
	}

	public async Task<List<TeamLink>> GetLinks()
	{
		var getLinksResult = await _hubConnection.InvokeAsync<TeamLinkGetLinksResult>("TeamLinkGetLinks");
		return !getLinksResult.Success
			? throw new Exception(getLinksResult.Error!.Detail)
			: getLinksResult.Links!;
	}

	public async Task<TeamLinkRevokeResult> RevokeLink(TeamLinkRevokeRequest teamLinkRevokeRequest)
	{
		return await _hubConnection.InvokeAsync<TeamLinkRevokeResult>("TeamLinkRevokeLink", teamLinkRevokeRequest);
	}
}
