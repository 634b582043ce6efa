/*
 * Prism pub/sub event with no payload, shared through the event aggregator.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Jobs
{   
    public class JobDeletedEvent : PubSubEvent
    {
    }
}
