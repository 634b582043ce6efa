using System;

namespace FendeVio.UI.Common.Behaviors
{
    /// <summary>
    /// Defines flags for enabling and disabling GridControlPanel buttons.
    /// </summary>
    [Flags]
    public enum GridControlPanelButtons
    {
        /// <summary>
        /// Disables all buttons on the GridControlPanel.
        /// </summary>
        None = 0,
        /// <summary>
        /// Enables the LeftContent button on the GridControlPanel, which expands and collapses all nodes if the grid is a TreeView.
        /// </summary>
        ExpandCollapse = 1,
        /// <summary>
        /// Enables the LeftContent button on the GridControlPanel, which exports data from the grid to Excel.
        /// </summary>
        Export = 2,
        /// <summary>
        /// Enables all buttons on the GridControlPanel.
        /// </summary>
        All = 3,
    }
}
