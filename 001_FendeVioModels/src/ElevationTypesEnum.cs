namespace FendeVio.Models
{
    /// <summary>
    /// Elevation types enumeration.
    /// </summary>
    public enum ElevationTypesEnum
    {
        /// <summary>
        /// Values follow declaration order, and Standard is the unset default.
        /// </summary>
        Standard,
        PunchedOpening,
        PunchedOpeningWithTransom,
        /// <summary>An elevation customized from a punched opening.</summary>
        Customization,
    }
}
