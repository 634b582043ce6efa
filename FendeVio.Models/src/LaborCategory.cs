namespace FendeVio.Models
{
    /// <summary>
    /// The category of labor a line item will refer to. This will affect the list of available rate items.
    /// </summary>
    public enum LaborCategory
    {
        /// <summary>
        /// Values are implicit from zero in declaration order, so reordering changes what stored
        /// categories mean.
        /// </summary>
        Installation,
        Fabrication,
        Glazing,
        Misc
    }
}
