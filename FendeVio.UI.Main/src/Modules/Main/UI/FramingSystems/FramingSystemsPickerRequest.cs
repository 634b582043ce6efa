using System;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// A request used to open the Framing Systems Explorer, which can be placed in a picker mode.
    /// </summary>
    public sealed class FramingSystemsPickerRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FramingSystemsPickerRequest"/> class.
        /// </summary>
        /// <param name="vendorId">The Vendor ID for this explorer.</param>
        /// <param name="isPickerMode">Indicates whether the explorer should be opened in picker mode.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="vendorId"/> is empty.</exception>
        public FramingSystemsPickerRequest(string vendorId, bool isPickerMode = false)
        {
            // Only the exact empty string is rejected. A null, or a value made only of whitespace,
            // passes this check and is stored as given.
            if (vendorId == string.Empty)
                throw new ArgumentException(nameof(vendorId));

            VendorId = vendorId;
            // This value can still be changed after construction, while VendorId is fixed.
            IsPickerMode = isPickerMode;
        }

        /// <summary>
        /// Gets the Vendor ID of this Framing Systems Explorer.
        /// </summary>
        public string VendorId { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this explorer should be opened in picker mode.
        /// </summary>
        public bool IsPickerMode { get; set; }
    }
}
