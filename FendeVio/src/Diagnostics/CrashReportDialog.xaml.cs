/*
 * Four choices about a crash report: decline once, send, or stop asking.
 */
namespace FendeVio.App.Diagnostics;

public enum CrashReportChoice
{
    NotThisTime,
    Send,
    DontAskForAWeek,
    DontAskAgain
}
