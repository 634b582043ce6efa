/*
 * Prism pub-sub event that delivers a TeamLinkChange payload to its subscribers.
 */
using Prism.Events;
using FendeVio.Api.Models.Notifications;

namespace FendeVio.Modules.Main.Events;

public sealed class TeamLinkChangedEvent : PubSubEvent<TeamLinkChange>
{
}
