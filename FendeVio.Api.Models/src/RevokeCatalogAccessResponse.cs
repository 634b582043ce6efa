/*
 * Reports whether catalog access was revoked; the constructor sets it once.
 */
namespace FendeVio.Api.Models;
public class RevokeCatalogAccessResponse(bool accessRevoked)
{

    public bool AccessRevoked { get; } = accessRevoked;
}
