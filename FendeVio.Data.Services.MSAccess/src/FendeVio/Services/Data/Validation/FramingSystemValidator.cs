/*
 * Validates a framing system and returns the message for the first rule it breaks, checking
 * description, then vertical, then horizontal add-to-daylight; returns null when all pass.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Data.Validation
{
    /// <summary>
    /// With no class interface, COM clients reach this class only through IFramingSystemValidator.
    /// </summary>
    [ComVisible(true)]
    [Guid("C1B2FF24-E890-4EBD-8ADE-E19369F59470")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FramingSystemValidator : IFramingSystemValidator
    {
        public string Validate(FramingSystem system)
        {
            // A null system throws NullReferenceException here, and a description of only
            // whitespace also fails.
            if (string.IsNullOrWhiteSpace(system.Description))
                return "Description is required.";

            // Both limits are exclusive: exactly 10 or -10 is rejected.
            if (system.VerticalAddToDaylight >= 10d || system.VerticalAddToDaylight <= -10d)
                return "Vertical Add To Daylight value must be between -10 and 10.";

            if (system.HorizontalAddToDaylight >= 10d || system.HorizontalAddToDaylight <= -10d)
                return "Horizontal Add To Daylight value must be between -10 and 10.";

            return null;
        }
    }
}
