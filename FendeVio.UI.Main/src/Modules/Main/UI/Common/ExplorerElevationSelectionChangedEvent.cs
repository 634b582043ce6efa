using System.Collections.Generic;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Common
{
    /// <summary>Published when the elevation selection in the explorer changes.</summary>
    public class ExplorerElevationSelectionChangedEvent : PubSubEvent<IReadOnlyList<string>> { }
}
