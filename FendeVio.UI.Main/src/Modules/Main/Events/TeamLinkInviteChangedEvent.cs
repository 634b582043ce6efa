/*
 * Prism pub-sub event that delivers a TeamLinkInviteChange payload to its subscribers.
 */
using Prism.Events;
using FendeVio.Api.Models.Notifications;

namespace FendeVio.Modules.Main.Events;

public sealed class TeamLinkInviteChangedEvent : PubSubEvent<TeamLinkInviteChange>
{
}
