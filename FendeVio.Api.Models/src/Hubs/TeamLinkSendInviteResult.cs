using System;
using FendeVio.Models.Teams;

namespace FendeVio.Api.Models.Hubs;

/// <summary>
/// Result of a TeamLink invite.
/// </summary>
public sealed class TeamLinkSendInviteResult : SignalRInvokeResult
{
	/// <summary>
	/// Error type names offered for failed invites.
	/// </summary>
	public const string ErrorTypeNotFound = "NOT_FOUND";
	public const string ErrorTypeCannotAddOwnTeam = "CANNOT_ADD_OWN_TEAM";
	public const string ErrorTypeInviteAlreadyPending = "INVITE_ALREADY_PENDING";
	public const string ErrorTypeTeamAlreadyLinked = "TEAM_ALREADY_LINKED";

	public TeamLinkSendInviteResult(TeamLinkInvite invite, ProblemDetails error = null)
		: base(error)
	{
		// At least one of invite or error is needed; both may be set.
		if (invite == null && error == null)
		{
			// The message is passed as the parameter name argument.
			throw new ArgumentNullException("Either invite or error must be specified.");
		}

		Invite = invite;
	}

	/// <summary>
	/// The TeamLinkInvite result. Null if the invitation was not sent.
	/// </summary>
	public TeamLinkInvite Invite { get; init; }
}
