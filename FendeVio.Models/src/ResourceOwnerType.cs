/*
 * Four kinds of resource owner, numbered 0 to 3 in declaration order.
 */
namespace FendeVio.Models;

public enum ResourceOwnerType
{
    CALVOBEX,
    Team,
    Job,
    Vendor
}
