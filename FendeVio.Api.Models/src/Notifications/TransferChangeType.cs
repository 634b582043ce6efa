/*
 * Kinds of change to a transfer. Members take the implicit values 0, 1 and 2.
 */
namespace FendeVio.Api.Models.Notifications;

public enum TransferChangeType
{
    Created,
    Cancelled,
    Accepted
}
