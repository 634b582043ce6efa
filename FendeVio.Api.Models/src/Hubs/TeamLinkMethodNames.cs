/*
 * String names for the team-link hub methods. Each value is the name both sides must agree on, so
 * renaming a constant's value breaks callers that still use the old string.
 */
namespace FendeVio.Api.Models.Hubs;

public static class TeamLinkMethodNames
{
    #region Const

    /// <summary>
    /// Each value is the constant's meaning prefixed with "TeamLink", written in PascalCase.
    /// </summary>
    public const string SEND_INVITE = "TeamLinkSendInvite";
    public const string ACCEPT_INVITE = "TeamLinkAcceptInvite";
    public const string DECLINE_INVITE = "TeamLinkDeclineInvite";
    public const string CANCEL_INVITE = "TeamLinkCancelInvite";
    public const string GET_INVITES = "TeamLinkGetInvites";
    public const string GET_LINK_CODE = "TeamLinkGetLinkCode";
    public const string GET_LINKS = "TeamLinkGetLinks";
    public const string REVOKE_LINK = "TeamLinkRevokeLink";

    #endregion
}
