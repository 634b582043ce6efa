namespace FendeVio.Models
{
    /// <summary>
    /// One of the five dimensions of the confidence matrix.
    /// </summary>
    public enum VendorConfidenceCategory
    {
        /// <summary>
        /// Positional values; append new categories at the end to keep saved matrices stable.
        /// </summary>
        Relationship,
        Pricing,
        Completeness,
        Accuracy,
        Currency,
    }
}
