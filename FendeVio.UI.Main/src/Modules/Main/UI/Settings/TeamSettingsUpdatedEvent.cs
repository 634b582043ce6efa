using Prism.Events;

namespace FendeVio.Modules.Main.UI.Settings
{
    // Moved out of EditTeamWbpSettingsViewModel.cs so the report data source can build without the screen.
    public class TeamSettingsUpdatedEvent : PubSubEvent
    {
    }
}
