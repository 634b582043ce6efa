namespace FendeVio.Entities
{
    public enum SideliteFillerHandling
    {
        /// <summary>
        /// Enum order defines the stored numbers; new members belong at the end.
        /// </summary>
        SwitchToFlatFillerUnderSidelite,
        ContinueSideliteFillerAlongWall,
        NoFillerUnderSidelite
    }
}
