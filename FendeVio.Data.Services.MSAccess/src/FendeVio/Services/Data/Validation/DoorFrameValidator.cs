/*
 * Checks a DoorFrame and returns the message for the first rule it breaks, or null when it passes.
 * The description is checked first, then the vertical transom glass bite, then the horizontal one.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Data.Validation
{
    [ComVisible(true)]
    [Guid("CAF27429-C871-404B-911E-F09BAE6F6E15")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DoorFrameValidator
    {
        const int MAX_GLASS_BITE = 10;

        public string Validate(DoorFrame system)
        {
            if (string.IsNullOrWhiteSpace(system.Description))
                return "Description is required.";

            // Both limits are exclusive: with MAX_GLASS_BITE at 10, a value of 9 passes while 10
            // and -10 fail.
            if (system.TransomAddToVerticalDaylight >= MAX_GLASS_BITE || system.TransomAddToVerticalDaylight <= -MAX_GLASS_BITE)
                return $"Vertical transom glass bite value must be between -5 and 5.";

            if (system.TransomAddToHorizontalDaylight >= MAX_GLASS_BITE || system.TransomAddToHorizontalDaylight <= -MAX_GLASS_BITE)
                return $"Horizontal transom glass bite value must be between -5 and 5.";

            return null;
        }
    }
}
