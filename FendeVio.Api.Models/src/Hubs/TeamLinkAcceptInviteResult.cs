/*
 * Accept-invite result on the hub result base, with two error type string constants; success still
 * follows only from Error being null.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkAcceptInviteResult : SignalRInvokeResult
{
	public const string ErrorTypeInviteNotFound = "NOT_FOUND";
	public const string ErrorTypeCannotAccept = "CANNOT_ACCEPT";

	public TeamLinkAcceptInviteResult() { }

	public TeamLinkAcceptInviteResult(ProblemDetails error)
		: base(error)
	{ }
}
