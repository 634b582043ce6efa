using System;

namespace FendeVio.Help;

/// <summary>
/// Where help context changes go: the editor sets <see cref="SendEvent"/> to publish a
/// <see cref="HelpContextChangedEvent"/>, so code without the event aggregator can report them.
/// </summary>
public static class HelpContext
{
    public static Action<HelpContextChangedEventArgs> SendEvent { get; set; }
}
