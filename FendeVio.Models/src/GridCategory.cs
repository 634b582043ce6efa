namespace FendeVio.Models {
    /// <summary>
    /// List grid category selector.
    /// </summary>
    public enum GridCategory {
        /// <summary>
        /// Values follow declaration order, and Jobs is the unset default.
        /// </summary>
        Jobs,
        FramingSystems,
        Entrances,
        DoorFrames,
        DoorLeaves,
        Parts,
        Glass
    }
}
