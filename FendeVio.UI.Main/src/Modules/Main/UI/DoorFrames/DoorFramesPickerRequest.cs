/*
 * Describes what a door frame picker should offer: the vendor, optional size, hand and subframe
 * constraints, a type filter, and the object scope to search.
 */
using System;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public sealed class DoorFramesPickerRequest
    {
        public DoorFramesPickerRequest(string vendorId, ObjectScope scope = ObjectScope.Catalog)
        {
            // Only an empty string is rejected; a null vendorId passes this check.
            if (vendorId == string.Empty)
                throw new ArgumentException(nameof(vendorId));

            VendorId = vendorId;
            Scope = scope;
        }

        /// <summary>
        /// This overload leaves Scope at its default enum value rather than ObjectScope.Catalog.
        /// </summary>
        public DoorFramesPickerRequest(string vendorId, bool showSelectButton)
        {
            if (vendorId == string.Empty)
                throw new ArgumentException(nameof(vendorId));

            VendorId = vendorId;
            ShowSelectButton = showSelectButton;
        }

        /// <summary>
        /// Chains to the first constructor with Catalog, then overwrites Scope, so the scope
        /// argument is the value that ends up stored.
        /// </summary>
        public DoorFramesPickerRequest(string vendorId, double width, double height, Hand hand, 
            bool allowSubframe = true, ObjectScope scope = ObjectScope.Catalog) : this(vendorId, ObjectScope.Catalog)
        {
            this.Width = width;
            this.Height = height;
            this.Hand = hand;
            this.AllowSubframe = allowSubframe;
            this.Scope = scope;
        }

        public string VendorId { get; }
        /// <summary>
        /// Starts true, and only the bool constructor can change it.
        /// </summary>
        private bool _showSelectButton = true;
        public bool ShowSelectButton {
            get => _showSelectButton;
            private set => _showSelectButton = value;
        }

        /// <summary>
        /// These stay null unless the sizing constructor or a caller sets them; null means the
        /// value was not given.
        /// </summary>
        public double? Width { get; set; }
        public double? Height { get; set; }
        public Hand? Hand { get; set; }
        public bool? AllowSubframe { get; set; }

        public double? ElevationHeight { get; set; }

        public bool IsNewDoorFrameMode { get; set; } = false;
        public bool IsPredefined { get; set; } = false;

        public DoorFrameType? DoorFrameTypeFilter { get; set; }
        public ObjectScope Scope { get; set; }
    }

}
