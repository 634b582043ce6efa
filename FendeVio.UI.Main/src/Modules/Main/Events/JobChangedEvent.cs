/*
 * Prism pub-sub event whose subscribers receive a JobChangedNotification payload.
 */
using Prism.Events;
using FendeVio.Api.Models.Notifications;

namespace FendeVio.Modules.Main.Events;

public sealed class JobChangedEvent : PubSubEvent<JobChangedNotification>;
