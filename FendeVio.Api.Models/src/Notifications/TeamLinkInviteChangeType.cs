/*
 * Kinds of change to a team-link invite. Members take the implicit values 0 and 1.
 */
namespace FendeVio.Api.Models.Notifications;

public enum TeamLinkInviteChangeType
{
    Added,
    Updated
}
