/*
 * Result of revoking a team link. The parameterless constructor means success, and the other
 * constructor wraps problem details for a failure.
 */
namespace FendeVio.Api.Models.Hubs;

public sealed class TeamLinkRevokeResult : SignalRInvokeResult
{
    #region Types

    /// <summary>
    /// Same string as the cancel-invite not-found code, so the code alone cannot tell which
    /// operation failed.
    /// </summary>
    public const string ErrorTypeLinkNotFound = "NOT_FOUND";
    public const string ErrorTypeCannotRevoke = "CANNOT_REVOKE";

    #endregion

    #region Constructors

    /// <summary>
    /// Success constructor.
    /// </summary>
    public TeamLinkRevokeResult() : base() { }

    /// <summary>
    /// Failure constructor.
    /// </summary>
    /// <param name="error">Problem details.</param>
    public TeamLinkRevokeResult(ProblemDetails error) : base(error) { }

    #endregion
}
