namespace FendeVio.Entities
{
    /**
    * Represents a point in 2d space
    */
    public class Point2D
    {
        /// <summary>
        /// A point in two dimensions.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
    }
}
