namespace FendeVio.Models
{
    /// <summary>
    /// The current status of the subscription. Active, Trialing, Canceled, Error.
    /// </summary>
    public enum SubscriptionStatus
    {
        /// <summary>
        /// Unset is zero, so a missing status reads as Unset rather than Active.
        /// </summary>
        Unset = 0,
        Active = 1,
        Trialing = 2,
        Canceled = 3,
        Error = 4,
        /// <summary>
        /// TrialNotStarted takes 5 and is not placed next to Trialing; keep the number.
        /// </summary>
        TrialNotStarted = 5,
    }
}
