using Prism.Events;

namespace FendeVio.Modules.Main.UI.Labor;

/// <summary>
/// Payload-free notice that labor rule sets changed.
/// </summary>
public class LaborConfigurationsChangedEvent : PubSubEvent
{
	// Whenever there is a change to labor settings, this event will get fired so dependencies can reload
}
