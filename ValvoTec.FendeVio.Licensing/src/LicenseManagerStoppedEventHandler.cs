/*
 * Declares a parameterless delegate type with no return value, for handlers of a stop
 * notification.
 */
namespace ValvoTec.FendeVio.Licensing
{
    public delegate void LicenseManagerStoppedEventHandler();
}
