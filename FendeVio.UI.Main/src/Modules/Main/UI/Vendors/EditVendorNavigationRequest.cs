/*
 * Carries the vendor to edit into the edit view: a null or absent id means creating a new vendor,
 * and any other id means editing that one.
 */
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Vendors
{
    public class EditVendorNavigationRequest
    {
        public EditVendorNavigationRequest()
        {
            Mode = ModificationMode.Create;
        }

        public EditVendorNavigationRequest(string vendorId)
        {
            VendorId = vendorId;
            Mode = VendorId is not null ? ModificationMode.Edit : ModificationMode.Create;
        }

        public string VendorId { get; }

        public ModificationMode Mode { get; }
    }
}
