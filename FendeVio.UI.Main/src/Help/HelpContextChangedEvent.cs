using Prism.Events;

namespace FendeVio.Help;

/// <summary>Published when the screen the user works in changes, so help can show the page about it.</summary>
public class HelpContextChangedEvent : PubSubEvent<HelpContextChangedEventArgs>;

/// <summary>The help page for the new context (a path such as "/docs/tooltabs-labor.md") and what changed it.</summary>
public class HelpContextChangedEventArgs(string helpPath, string trigger)
{
    public string HelpPath { get; } = helpPath;

    public string Trigger { get; } = trigger;
}
