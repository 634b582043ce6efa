/*
 * Holds the fixed arguments for opening the entrance door-frame editor. The constructor checks
 * them, and every property is read-only afterwards.
 */
using System;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public class EditEntranceDoorFrameNavigationRequest
    {
        public EditEntranceDoorFrameNavigationRequest(
            string vendorId,
            Entrance entrance,
            ObjectScope scope,
            ModificationMode mode,
            bool allowSubframes = true)
        {
            // The entrance, its DoorFrame and vendorId must all be non-null, or the constructor
            // throws before any property is set.
            if (entrance == null)
                throw new ArgumentNullException(nameof(entrance));

            if (entrance.DoorFrame == null)
                throw new ArgumentException(@"entrance parameter has a null DoorFrame.", nameof(entrance));

            if (vendorId == null)
                throw new ArgumentNullException(nameof(vendorId));

            VendorId = vendorId;
            Entrance = entrance;
            Scope = scope;
            Mode = mode;
            // Subframes are allowed unless the caller passes false.
            AllowSubframes = allowSubframes;
        }

        public string VendorId { get; }
        public Entrance Entrance { get; }
        public ObjectScope Scope { get; }
        public ModificationMode Mode { get; }
        public bool AllowSubframes { get; }
    }
}
