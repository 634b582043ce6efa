namespace FendeVio.Models
{
    /// <summary>
    /// Bounding box and region area information suitable for determining a unique region within a set of similar regions.
    /// </summary>
    public record RegionMetadata
    {
        /// <summary>
        /// As a record with init-only members, equality compares all three doubles exactly.
        /// Area and the bounding box dimensions are independent values, and nothing here keeps them
        /// consistent with each other.
        /// </summary>
        public double Area { get; init; }
        public double BoundingBoxWidth { get; init; }
        public double BoundingBoxHeight { get; init; }
    }
}
