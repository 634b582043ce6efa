namespace FendeVio.Models
{
    /// <summary>
    /// Represents the current team's identity and effective subscription status.
    /// TeamId and TeamName identify the specific team.
    /// SubscriptionStatus reflects the effective subscription for that team.
    /// </summary>
    public record TeamAccount
    (
        string CompanyId,
        string CompanyName,
        string TeamId,
        string TeamName,
        SubscriptionStatus SubscriptionStatus
    )
    {
        /// <summary>
        /// Defaults to an empty list, so callers can enumerate without a null check when none are
        /// set.
        /// </summary>
        public IReadOnlyList<string> Entitlements { get; init; } = Array.Empty<string>();
    }
}
