using FendeVio.Models;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

/// <summary>
/// Publishes the changed Elevation itself, so subscribers need no separate lookup.
/// </summary>
public class ElevationDetailsChangedEvent : PubSubEvent<Elevation>;
