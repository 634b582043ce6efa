/*
 * Prism publish-subscribe event whose payload is the updated FramingSystem.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common
{
	public class FramingSystemUpdatedEvent : PubSubEvent<FramingSystem>
	{
	}
}
