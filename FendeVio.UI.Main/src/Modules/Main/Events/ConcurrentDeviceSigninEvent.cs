/*
 * Prism pub-sub event that carries no payload to its subscribers.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.Events;

public class ConcurrentDeviceSigninEvent : PubSubEvent;
