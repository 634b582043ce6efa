using System.ComponentModel;

namespace FendeVio.Models
{
    /// <summary>
    /// Define the frame category to track the type of assemblies used
    /// </summary>
    public enum FrameCategory
    {
        /// <summary>
        /// Storefront is zero and the unset default. Values follow declaration order, so add new
        /// categories at the end.
        /// </summary>
        Storefront, 
        [Description("Curtain Wall")]
        CurtainWall, 
        [Description("Window Wall")]
        WindowWall,
        [Description("Frameless Partition")]
        FramelessPartition,
        [Description("Other")]
        Other,
        [Description("Window")]
        Window
    }
}
