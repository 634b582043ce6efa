namespace FendeVio.App.Diagnostics;

/// <summary>
/// Reported only when a genuine native (C++) crash was detected from the breadcrumb trail or a
/// minidump — never from ordinary application exit, whose trace shows nothing open.
/// </summary>
public sealed class DrawingNativeCrashException : Exception
{
    /// <summary>
    /// Only the message is set; there is no inner exception, because the crash happened in native
    /// code.
    /// </summary>
    public DrawingNativeCrashException(string message)
        : base(message)
    {
    }
}
