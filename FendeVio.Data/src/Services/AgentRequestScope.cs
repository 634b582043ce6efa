namespace FendeVio.Data.Services;

/// <summary>
/// Marks, for the current async flow, that the requests made in it are the program's own (a
/// background save) and not made on behalf of an agent, so they carry no agent attribution.
/// </summary>
public static class AgentRequestScope
{
    private static readonly AsyncLocal<bool> _suppressed = new AsyncLocal<bool>();

    public static bool IsSuppressed => _suppressed.Value;

    /// <summary>
    /// Suppresses agent attribution until the returned scope is disposed.
    /// </summary>
    public static IDisposable Suppress()
    {
        var previous = _suppressed.Value;
        _suppressed.Value = true;
        return new Scope(previous);
    }

    private sealed class Scope : IDisposable
    {
        private readonly bool _previous;

        public Scope(bool previous)
        {
            _previous = previous;
        }

        public void Dispose()
        {
            _suppressed.Value = _previous;
        }
    }
}
