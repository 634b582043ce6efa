/*
 * Prism pub-sub event with no payload, so subscribers receive only the signal.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.Events;

public class TestEvent : PubSubEvent;
