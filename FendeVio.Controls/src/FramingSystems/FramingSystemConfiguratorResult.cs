using System;
using System.Runtime.InteropServices;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    ///     Allows VBA to pass in an instance of this class
    ///     to the framing system and then VBA can be informed of
    ///     details surrounding the process through the final
    ///     state object.
    /// </summary>
    [ComVisible(true)]
    [Guid("EF887904-7B48-4D63-9FD6-F173316CA4E1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FramingSystemConfiguratorResult : IFramingSystemConfiguratorResult
    {
        public int FramingSystemId { get; set; }

        public bool Saved { get; set; }
    }
}
