namespace FendeVio.Entities
{
    public enum SideliteFillerHandling
    {
        /// <summary>
        /// Enum order defines the stored numbers; new members belong at the end.
        /// </summary>
        SwitchToFlatFillerUnderSidelite,
        ContinueSideliteFillerAlongWall,
        NoFillerUnderSidelite,
        /// <summary>
        /// Later names of the same stored numbers: real filler runs the whole jamb height next to
        /// a bulkhead ("Continue Sidelite Filler"), flat fillers are left out ("Do not use
        /// Filler"), and job files migrated from the sidelites-only flag take the wall filler
        /// components 116 and 117, as the vendor migration sets 1 for them.
        /// </summary>
        BothRealFiller = ContinueSideliteFillerAlongWall,
        BothFlatFiller = NoFillerUnderSidelite,
        IncludeSeparateSideliteFillingSystem = ContinueSideliteFillerAlongWall
    }
}
