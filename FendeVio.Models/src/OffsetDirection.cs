namespace FendeVio.Models
{
    /// <summary>
    /// Specify the direction a serial dim offsets from its parent measurement in charts/tables.
    /// </summary>
    public enum OffsetDirection
    {
        /// <summary>
        /// Offset to the up or right of the parent measurement
        /// </summary>
        UpOrRight,

        /// <summary>
        /// Offset to the down or left of the parent measurement
        /// </summary>
        DownOrLeft
    }
}
