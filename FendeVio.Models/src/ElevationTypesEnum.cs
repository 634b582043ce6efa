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
        // Members the v16 engine (FendeVio.Core) uses.
        Storefront,
        /// <summary>An elevation customized from a punched opening.</summary>
        Customization,
    }
}
