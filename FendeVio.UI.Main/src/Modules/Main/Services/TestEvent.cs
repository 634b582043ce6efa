/*
 * Declares Prism event types passed through the event aggregator; the team link, invite, transfer
 * and job events carry notification payloads, while the other two carry none.
 */
using Prism.Events;
using FendeVio.Api.Models.Notifications;

namespace FendeVio.Modules.Main.Services
{
    public class TestEvent : PubSubEvent { }
    public class ConcurrentDeviceSigninEvent : PubSubEvent { }
    public sealed class TeamLinkInviteChangedEvent : PubSubEvent<TeamLinkInviteChange> { }
    public sealed class TeamLinkChangedEvent : PubSubEvent<TeamLinkChange> { }
    public sealed class TransferChangeEvent : PubSubEvent<TransferChange> { }
    public sealed class JobChangedEvent : PubSubEvent<JobChangedNotification> { }
}
