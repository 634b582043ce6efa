using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Data side selection
    /// </summary>
    public enum SAOSideSelectionEnum
    {
        /// <summary>
        /// Same data entered for top to equal all 4 sides;
        /// </summary>
        [Description("All Sides")]
        AllSides,

        /// <summary>
        /// Data entered for top and side to equal the bottom;
        /// </summary>
        [Description("Horizontal And Verticals")]
        HorizontalsandVerticals,

        /// <summary>
        /// Data entered for each side
        /// </summary>
        [Description("Each Side")]
        EachSide,
        // Members the screens use.
        None,
    }
}
