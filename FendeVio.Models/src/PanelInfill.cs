using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// The possible types of fill in an infill panel in a curtain wall.
    /// </summary>
    public enum PanelInfill
    {
        /// <summary>
        /// None is zero, so a default panel has no infill; append new fills at the end.
        /// </summary>
        [Description("None")]
        None,

        [Description("Concrete")]
        Concrete,

        [Description("Block")]
        Block,

        [Description("Brick")]
        Brick
    }
}
