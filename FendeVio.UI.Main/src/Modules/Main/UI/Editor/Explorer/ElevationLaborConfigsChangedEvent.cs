/*
 * Declares a Prism pub/sub event with no payload, received as a bare notification.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

public class ElevationLaborConfigsChangedEvent : PubSubEvent;
