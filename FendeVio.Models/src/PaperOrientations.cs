namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the page orientation
    /// </summary>
    public enum PaperOrientations
    {
        /// <summary>
        /// The earlier standard
        /// </summary>
        Portrait,

        /// <summary>
        /// Wide format
        /// </summary>
        Landscape
    }
}
