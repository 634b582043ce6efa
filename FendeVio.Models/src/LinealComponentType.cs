namespace FendeVio.Models
{
    /// <summary>
    /// The different types of stop components that will be on a frame member.
    /// </summary>
    public enum LinealComponentType
    {
        /// <summary>
        /// No lineal type is currently specified
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Gaskets for securing glass and are removable from the frame after the frame is installed. 
        /// </summary>
        GlazingGasket = 1,
        /// <summary>
        /// Stops for securing doors against the frame and are removable from the frame after the frame is installed.
        /// </summary>
        DoorStops = 3,

        /// <summary>
        /// Stops for securing doors against the frame to allow for closing panels and are removable from the frame after the frame is installed.
        /// </summary>
        Adapter = 4,

        /// <summary>
        /// The main body of a frame, including both the perimeter of the frame and the end caps on the elvation, splines and bridges.
        /// </summary>
        FramePerimeter = 5,
    }
}
