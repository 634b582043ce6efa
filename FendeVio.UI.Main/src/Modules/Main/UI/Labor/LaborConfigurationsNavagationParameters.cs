/*
 * Carries the tab index to open when navigating to labor settings.
 */
namespace FendeVio.Modules.Main.UI.Labor;

public class LaborConfigurationsNavagationParameters

{
	public int TabIndex { get; set; }
}
