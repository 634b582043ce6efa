/*
 * Plain holder whose constructor sets all five values. The model and vendor id stay settable
 * afterwards, while the two splice flags and the config type are fixed at construction.
 */
#nullable disable
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class SpliceConfigurationNavigationRequest
    {
        public SpliceConfigurationModel SpliceConfigurationModel { get; set; }
        public bool HasFaceCapSplice { get; }
        public bool HasPressurePlateSplice { get; }
        public SpliceConfigType SpliceConfigType { get; }
        public string VendorId { get; set; }

        public SpliceConfigurationNavigationRequest(SpliceConfigurationModel spliceConfigurationModel, bool hasFaceCapSplice, bool hasPressurePlateSplice,
            string vendorId, SpliceConfigType spliceConfigType)
        {
            SpliceConfigurationModel = spliceConfigurationModel;
            HasFaceCapSplice = hasFaceCapSplice;
            HasPressurePlateSplice = hasPressurePlateSplice;
            VendorId = vendorId;
            SpliceConfigType = spliceConfigType;
        }
    }
}
