using System;

namespace FendeVio.Entities
{
    /// <summary>
    /// Defines a single frame type.
    /// </summary>
    public class FrameType
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id of the frame type.</value>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the type of the frame.
        /// </summary>
        /// <value>The type of the frame.</value>
        public string Type { get; set; }
    }
}
