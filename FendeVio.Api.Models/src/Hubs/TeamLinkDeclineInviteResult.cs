/*
 * Decline-invite result with its own copy of the hub result pattern rather than inheriting it:
 * Success is true only while Error is null, and the parameterless constructor leaves Error null.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkDeclineInviteResult
{
    public const string ErrorTypeInviteNotFound = "NOT_FOUND";
    public const string ErrorTypeCannotDecline = "CANNOT_DECLINE";

    public TeamLinkDeclineInviteResult()
    {
    }

    public TeamLinkDeclineInviteResult(ProblemDetails error)
    {
        Error = error;
    }

    public bool Success => Error == null;

    public ProblemDetails Error { get; init; }
}
