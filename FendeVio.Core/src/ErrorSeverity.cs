namespace FendeVio.Core
{
    /// <summary>
    /// How serious a job or elevation error is. Silenced errors are kept but not brought to the
    /// user's attention.
    /// </summary>
    public enum ErrorSeverity
    {
        Error,
        Warning,
        Silenced
    }
}
