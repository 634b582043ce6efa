namespace FendeVio.Models
{
    /// <summary>
    /// Specifies when the results of a poll are shown.
    /// </summary>
    public enum PollResultsVisibility
    {
        /// <summary>
        /// AfterVote is zero and so is the default visibility.
        /// </summary>
        AfterVote,
        Always,
        AfterClose
    }
}
