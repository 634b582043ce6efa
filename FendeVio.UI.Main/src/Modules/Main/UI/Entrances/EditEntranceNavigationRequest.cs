/*
 * Carries the parameters for a navigation to the entrance editor: the required vendor id, the edit
 * mode and scope, an optional copy source, and optional entrance, door frame and door leaf ids. It
 * also carries an optional predefined flag and a door-frame-type filter. Every value is supplied
 * through the constructor; only the mode, scope, copy source and door ids can be changed
 * afterwards.
 */
using System;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances
{
    public class EditEntranceNavigationRequest
    {

        public string EntranceId { get; } = string.Empty;

        public string VendorId { get; }

        public ModificationMode Mode { get; set; }

        public ObjectScope Scope { get;set; }

        public VendorObjectCopySource? CopySource { get; set; }

        public string? DoorFrameId { get; set; }
        public string? DoorLeafId { get; set; }

        public bool? IsPredefined { get; }
        public DoorFrameType? DoorFrameTypeFilter { get; }

        public double? ProfileFilter { get; }

        public EditEntranceNavigationRequest(string vendorId, ModificationMode mode, ObjectScope scope,
        VendorObjectCopySource? copySource, string? entranceId = default, string? doorFrameId = default, string? doorLeafId = default,
        bool? isPredefined = default, DoorFrameType? doorFrameTypeFilter = default)
        {
            // Only the vendor id is required; every other argument may be null.
            ArgumentNullException.ThrowIfNull( vendorId );

            this.VendorId = vendorId;
            this.Mode = mode;
            this.Scope = scope;

            this.EntranceId = entranceId!;

            this.CopySource = copySource;
            this.DoorFrameId = doorFrameId!;
            this.DoorLeafId = doorLeafId!;

            this.IsPredefined = isPredefined;
            this.DoorFrameTypeFilter = doorFrameTypeFilter;
        }

    }

}
