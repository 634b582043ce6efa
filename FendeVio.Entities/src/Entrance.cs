namespace FendeVio.Entities
{
    /// <summary>
    /// Links one description to a door frame and a door inside a job elevation, all by integer id.
    /// </summary>
    public class Entrance
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public int DoorFrameId { get; set; }
        public int DoorId { get; set; }
        public int JobId { get; set; }
        public int ElevationId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Entrance"/> class.
        /// </summary>
        public Entrance() { }
    }
}
