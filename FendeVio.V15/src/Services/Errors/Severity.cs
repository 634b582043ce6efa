/*
 * Two-level severity; with no explicit values, Fault is 0 and Warning is 1.
 */
namespace FendeVio.Services.Errors
{
    public enum Severity
    {
        Fault,
        Warning
    }
}
