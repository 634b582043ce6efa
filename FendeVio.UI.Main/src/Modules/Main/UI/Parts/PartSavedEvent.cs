using Prism.Events;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// The part a parts manager saved, with the part number it had before the save (set on a
    /// rename), the vendor it belongs to and the scope (catalog or job) it was saved in.
    /// </summary>
    public class PartSavedEventArgs
    {
        public PartSavedEventArgs(Part part, string previousPartNumber, string vendorId, ObjectScope scope)
        {
            Part = part;
            PreviousPartNumber = previousPartNumber;
            VendorId = vendorId;
            Scope = scope;
        }

        public Part Part { get; }

        public string PreviousPartNumber { get; }

        public string VendorId { get; }

        public ObjectScope Scope { get; }
    }

    /// <summary>
    /// Published by the parts managers after a part is saved; open editors swap the saved part into
    /// their lists when the vendor and scope match.
    /// </summary>
    public class PartSavedEvent : PubSubEvent<PartSavedEventArgs>
    {

    }
}
