namespace FendeVio.Entities
{
    /// <summary>
    /// Represents a horizontal line in the ElevationMetedata that has a multiple rail split
    /// </summary>
    public class MetaSplit
    {
        /// <summary>
        /// The height of the main split from the bottom of the window in inches
        /// </summary>
        public double Profile { get; set; }
        /// <summary>
        /// The number of additional rails in the split
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// The index of the <see cref="ElevationCommand"/> that encodes this split
        /// </summary>
        public int CommandIndex { get; set; }
        /// <summary>
        /// The <see cref="MetaHorizontal"/> representation of the bottom rail of the split
        /// </summary>
        public MetaHorizontal BottomHorizontal { get; set; }
        /// <summary>
        /// The <see cref="MetaHorizontal"/> representation of the top rail of the split
        /// </summary>
        public MetaHorizontal TopHorizontal { get; set; }
    }
}
