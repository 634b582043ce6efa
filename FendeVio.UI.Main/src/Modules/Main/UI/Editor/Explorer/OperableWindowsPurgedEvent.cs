/*
 * Declares a Prism pub/sub event with no payload, published as a plain signal.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

public class OperableWindowsPurgedEvent : PubSubEvent;
