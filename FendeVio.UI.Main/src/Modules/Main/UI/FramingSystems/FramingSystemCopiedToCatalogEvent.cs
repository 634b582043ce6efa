using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// The vendor copy a save made of a predefined framing system, with the id of the system it was
    /// copied from.
    /// </summary>
    public class FramingSystemCopiedToCatalogEventArgs
    {
        public FramingSystemCopiedToCatalogEventArgs(string originalId, FramingSystem copy)
        {
            OriginalId = originalId;
            Copy = copy;
        }

        public string OriginalId { get; }

        public FramingSystem Copy { get; }
    }

    /// <summary>
    /// Published when a save copies a predefined framing system into the vendor's catalog; an open
    /// editor of that system moves onto the copy.
    /// </summary>
    public class FramingSystemCopiedToCatalogEvent : PubSubEvent<FramingSystemCopiedToCatalogEventArgs>
    {

    }
}
