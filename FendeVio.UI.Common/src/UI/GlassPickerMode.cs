namespace FendeVio.UI.Common.UI
{
    /// <summary>
    /// Provides enumeration of the mode of the GlassPicker.
    /// </summary>
    /// <remarks>
    /// It is most likely that this property is temporary until the Job/Catalog owners
    /// are more clear.
    /// </remarks>
    public enum GlassPickerMode
    {
        /// <summary>
        /// The GlassPicker is in use by a Job.
        /// </summary>
        Picker,

        /// <summary>
        /// The GlassPicker is being used with the Catalog.
        /// </summary>
        Catalog,
    }
}
