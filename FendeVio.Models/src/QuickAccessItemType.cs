namespace FendeVio.Models
{
    /// <summary>
    /// The type of item being added to the toolbar.
    /// </summary>
    public enum QuickAccessItemType
    {
        /// <summary>
        /// A report, outputs a PDF
        /// </summary>
        Report,

        /// <summary>
        /// An export operation outputs text file or opens launch app friendly file
        /// </summary>
        Export,

        /// <summary>
        /// A view is opened
        /// </summary>
        View,
        /// <summary>A client.</summary>
        Client,
        /// <summary>A job.</summary>
        Job,
        /// <summary>A job's elevations.</summary>
        JobElevations,
    }
}
