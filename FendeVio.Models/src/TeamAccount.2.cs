/*
 * An immutable record linking a company and a team to a subscription status.
 */
namespace FendeVio.Models;

public record TeamAccount(
    string CompanyId,
    string CompanyName,
    string TeamId,
    string TeamName,
    SubscriptionStatus SubscriptionStatus);
