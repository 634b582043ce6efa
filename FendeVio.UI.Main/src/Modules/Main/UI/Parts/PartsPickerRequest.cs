/*
 * Carries the vendor, picker mode and optional handling filter used to open a parts picker. Both
 * constructors reject an empty vendor id but accept null, and both default the mode to
 * CatalogPicker.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartsPickerRequest
    {
        public string VendorId { get; set; }
        public PartsPickerMode Mode { get; set; }
        /// <summary>
        /// Null means no handling filter; only the second constructor sets it.
        /// </summary>
        public PartHandling? FilterByHandling { get; set; }

        public PartsPickerRequest( string vendorId, PartsPickerMode mode = PartsPickerMode.CatalogPicker )
        {
            if( vendorId == string.Empty )
                throw new ArgumentException("vendorId");

            VendorId = vendorId;
            Mode = mode;
        }

        public PartsPickerRequest( string vendorId, PartHandling filterByHandling, PartsPickerMode mode = PartsPickerMode.CatalogPicker )
        {
            if( vendorId == string.Empty )
                throw new ArgumentException("vendorId");

            VendorId = vendorId;
            Mode = mode;
            FilterByHandling = filterByHandling;
        }
    }
}
