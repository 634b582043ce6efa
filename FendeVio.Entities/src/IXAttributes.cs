namespace FendeVio.Entities
{
    /// <summary>
    /// Extra situational attributes of ElevationModel's custom properties
    /// </summary>
    public interface IXAttributes
    {
        /// <summary>
        /// Keyed by field name, so any custom property can be read without a fixed member.
        /// </summary>
        string this[string fieldName] { get; set; }
    }
}
