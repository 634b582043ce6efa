namespace FendeVio.Modules.Main.UI.Jobs;

/// <summary>
/// Jobs can have either of two statuses: “Accepted” and “Bidding”
/// </summary>
public enum Status
{
    /// <summary>
    /// Bidding comes first, so a default-valued job status is Bidding.
    /// </summary>
    Bidding, Accepted
}
