/*
 * Lists two job statuses, Bidding and Accepted, which take the values 0 and 1.
 */
namespace FendeVio.Modules.Main.UI.Jobs;

public enum Status
{
    Bidding,
    Accepted,
}
