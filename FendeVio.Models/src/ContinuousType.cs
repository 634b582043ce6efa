namespace FendeVio.Models
{
    /// <summary> extension continuous part option </summary>
    public enum ContinuousType
    {
        /// <summary>
        /// Horizontal is zero, so it is the value an unset field reads as.
        /// </summary>
        Horizontal,
        Vertical,
        // Members the screens use.
        Head,
    }
}
