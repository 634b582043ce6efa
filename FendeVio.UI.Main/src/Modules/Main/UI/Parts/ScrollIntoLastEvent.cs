/*
 * A Prism event with an int payload that also declares its own Position property.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Parts
{
	public class ScrollIntoLastEvent : PubSubEvent<int>
	{
		public int Position { get; set; }
	}

}
