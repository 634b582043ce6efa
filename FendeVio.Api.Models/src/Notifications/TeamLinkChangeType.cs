/*
 * Kinds of change to a team link. Members take the implicit values 0, 1 and 2.
 */
namespace FendeVio.Api.Models.Notifications;

public enum TeamLinkChangeType
{
    Added,
    Updated,
    Removed
}
