namespace FendeVio.Models;

/// <summary>
/// Marks writes made by an automated agent rather than by a person in the UI.
/// Clients send <see cref="HeaderName"/> with the writing agent's email; the label
/// recorded for such writes is <see cref="Prefix"/> followed by that email.
/// </summary>
public static class AgentAttribution
{
    /// <summary>Request header carrying the agent email.</summary>
    public const string HeaderName = "X-FendeVio-Agent";

    /// <summary>Prefix applied to form the agent label ("AGENT-" + email).</summary>
    public const string Prefix = "AGENT-";

    public static string Label(string email) => Prefix + email;

    /// <summary>
    /// Null is not an agent label; the prefix check is ordinal and case-sensitive.
    /// </summary>
    public static bool IsAgentLabel(string actor) =>
        actor != null && actor.StartsWith(Prefix, StringComparison.Ordinal);
}
