namespace FendeVio.Models
{
    /// <summary>
    /// This defines the type of distribution for a DXF report.
    /// </summary>
    public enum DrawingDistribution
    {
        /// <summary>
        /// Denotes that there will be one entity per configured page count
        /// </summary>
        OnePerPage,
        /// <summary>
        /// Denotes that there will be many entities per configured page count
        /// </summary>
        MultiplePerPage
    }
}
