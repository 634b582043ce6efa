/*
 * Defines Prism event-aggregator events and their immutable payloads. One reports whether job
 * parts for a vendor are being processed. One reports that a vendor's catalog parts changed. One
 * reports that finishes changed, with flags for job scope and whether the finish list must be
 * reloaded. Publishers and subscribers share these types through the aggregator.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class JobPartProcessingEventArgs
    {
        public JobPartProcessingEventArgs(string vendorId, bool isProcessing)
        {
            VendorId = vendorId;
            IsProcessing = isProcessing;
        }

        public string VendorId { get; }

        public bool IsProcessing { get; }
    }

    public class JobPartProcessingEvent : PubSubEvent<JobPartProcessingEventArgs>
    {
    }

    public class CatalogPartsUpdatedEventArgs
    {
        public CatalogPartsUpdatedEventArgs(string vendorId)
        {
            VendorId = vendorId;
        }

        public string VendorId { get; }
    }

    public class CatalogPartsUpdatedEvent : PubSubEvent<CatalogPartsUpdatedEventArgs>
    {
    }
    public class FinishesUpdatedEventArgs
    {
        public FinishesUpdatedEventArgs(bool isJob, string vendorId, bool reloadFinishList)
        {
            IsJob = isJob;
            VendorId = vendorId;
            ReloadFinishList = reloadFinishList;
        }

        public bool IsJob { get; }

        public string VendorId { get; }

        public bool ReloadFinishList { get; }
    }

    public class FinishesUpdatedEvent : PubSubEvent<FinishesUpdatedEventArgs>
    {
    }
}
