namespace FendeVio.Models
{
    /// <summary>
    /// Specifies the number of panes of glass.
    /// </summary>
    public enum Panes
    {
        /// <summary>
        /// Single Pane
        /// </summary>
        Single = 1,

        /// <summary>
        /// Double Pane
        /// </summary>
        Double = 2,

        /// <summary>
        /// Triple Pane
        /// </summary>
        Triple = 3
    }
}
