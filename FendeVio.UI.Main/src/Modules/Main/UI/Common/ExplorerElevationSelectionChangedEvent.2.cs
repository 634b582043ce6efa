using System.Collections.Generic;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Common;

/// <summary>
/// Fired when the Elevations Explorer selection changes. Carries a list of strings.
/// </summary>
public class ExplorerElevationSelectionChangedEvent : PubSubEvent<IReadOnlyList<string>>
{
}
