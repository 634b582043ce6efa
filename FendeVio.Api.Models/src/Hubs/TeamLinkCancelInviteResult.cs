/*
 * Result of cancelling a team-link invite. It carries no payload: the parameterless constructor
 * means success, and the other constructor wraps problem details for a failure.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkCancelInviteResult : SignalRInvokeResult
{
    #region Types

    /// <summary>
    /// Error type codes are plain strings that callers compare against, so changing a value breaks
    /// any code matching the old one.
    /// </summary>
    public const string ErrorTypeInviteNotFound = "NOT_FOUND";
    public const string ErrorTypeCannotCancel = "CANNOT_CANCEL";

    #endregion

    #region Constructors

    /// <summary>
    /// Success constructor.
    /// </summary>
    public TeamLinkCancelInviteResult() : base() { }

    /// <summary>
    /// Failure constructor.
    /// </summary>
    /// <param name="error">Problem details.</param>
    public TeamLinkCancelInviteResult(ProblemDetails error) : base(error) { }

    #endregion
}
