/*
 * A Prism event that carries whether the labor elevation filter is enabled and its elevation code.
 */
namespace FendeVio.Modules.Main.UI.Labor
{
    public record LaborActiveElevationFilterChangedPayload(
		bool IsEnabled,
		string ElevationCode);

	public class LaborActiveElevationFilterChangedEvent : Prism.Events.PubSubEvent<LaborActiveElevationFilterChangedPayload> { } 

}
