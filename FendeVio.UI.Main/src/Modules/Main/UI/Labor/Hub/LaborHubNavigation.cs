/*
 * Builds the Prism navigation parameters for opening the labor hub: the tab is always added, while
 * a configuration id is added only when non-empty and the active-elevation filter flag only when
 * true.
 */
using Prism.Common;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Labor.Hub;

public static class LaborHubNavigation
{
	public const string Tab = nameof(Tab);
	public const string ConfigId = "configId";

	public static NavigationParameters Create(LaborHubTab tab, string? configId = null, bool filterByActiveElevation = false)
	{
		var parameters = new NavigationParameters
		{
			{ Tab, tab }
		};

		if (!string.IsNullOrEmpty(configId))
		{
			parameters.Add(ConfigId, configId);
		}

		if (filterByActiveElevation)
		{
			parameters.Add("filterByActiveElevation", true);
		}

		return parameters;
	}
}
