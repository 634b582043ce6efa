/*
 * Pairs a framing system model with the identifiers and labels shown when choosing one. The
 * constructor copies OriginalFrameId from model.OriginalId, so model must not be null;
 * Description, UsedBy and Model are fixed after construction, while FrameId, Source and
 * OriginalFrameId stay settable.
 */
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class FramingSystemSelection
    {

        public FramingSystemSelection(string frameId, string description, string usedBy, VendorObjectCopySource source, Models.FramingSystem model)
        {
            FrameId = frameId;
            Description = description;
            UsedBy = usedBy;
            Source = source;
            Model = model;
            OriginalFrameId = model.OriginalId;
        }

        public string FrameId { get; set; }

        public string Description
        {
            get;
        }

        public string UsedBy
        {
            get;
        }

        public VendorObjectCopySource Source { get; set; }
        public Models.FramingSystem Model
        {
            get;
        }

        public string OriginalFrameId { get; set; }
    }
}
