namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// Defines the potential sources of a copied vendor object, for example,
    /// a copied FramingSystem, Door, Elevation, etc.
    /// </summary>
    public enum VendorObjectCopySource
    {
        /// <summary>
        /// The object came from the predefined filesystem.
        /// </summary>
        PredefinedCatalog,
        /// <summary>
        /// The object came from the user catalog.
        /// </summary>
        UserCatalog,
        /// <summary>
        /// The object came from the Job.
        /// </summary>
        Job,
        /// <summary>
        /// Not a copy: the object is new.
        /// </summary>
        None,
        // Members the screens use.
        SelectFromCalvobex,
        SelectFromOtherVendor,
    }
}
