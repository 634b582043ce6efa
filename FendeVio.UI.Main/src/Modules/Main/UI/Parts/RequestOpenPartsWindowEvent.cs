using Prism.Events;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// Asks the parts window to open on a tab for a vendor: a window already open takes the request
    /// through this event, a new one through its navigation parameter "request".
    /// </summary>
    public class RequestOpenPartsWindowEventArgs
    {
        public RequestOpenPartsWindowEventArgs(PartsWindowTab tab, string vendorId)
        {
            Tab = tab;
            VendorId = vendorId;
        }

        public PartsWindowTab Tab { get; }

        public string VendorId { get; }

        /// <summary>Opens the tab with its finishes node selected.</summary>
        public bool ExpandFinishes { get; set; }

        /// <summary>A profile document handed to the profile import tab, with its file name.</summary>
        public byte[] ProfileImportDocumentBytes { get; set; }

        public string ProfileImportFileName { get; set; }
    }

    public class RequestOpenPartsWindowEvent : PubSubEvent<RequestOpenPartsWindowEventArgs>
    {
    }
}
