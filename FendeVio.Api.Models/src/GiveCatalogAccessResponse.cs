/*
 * Reports whether catalog access was granted; the constructor sets it once.
 */
namespace FendeVio.Api.Models;

public class GiveCatalogAccessResponse(bool accessGranted)
{
    public bool AccessGranted { get; } = accessGranted;
}
