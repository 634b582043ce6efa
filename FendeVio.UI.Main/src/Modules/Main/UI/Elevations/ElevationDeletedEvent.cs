/*
 * Prism pub-sub event type whose payload is a single string.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class ElevationDeletedEvent : PubSubEvent<string> { }
}
