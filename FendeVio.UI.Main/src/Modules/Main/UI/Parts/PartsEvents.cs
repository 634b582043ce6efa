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

    /// <summary>
    /// Published with the vendor and an on or off flag while job parts are being processed.
    /// </summary>
    public class JobPartProcessingEvent : PubSubEvent<JobPartProcessingEventArgs>
    {

    }

    /// <summary>
    /// Raised by the Catalog Parts and Job Parts managers after a successful
    /// repository save, and also by PartSaveInterceptor whenever
    /// PartRepository.SavePart is called from outside the managers (e.g.,
    /// Framing Systems Editor auto-create). Subscribers (PartsViewModel,
    /// FramingSystemEditorViewModel) can refresh in place when the affected
    /// vendor matches; otherwise they no-op.
    /// </summary>
    public class CatalogPartsUpdatedEventArgs
    {
        public CatalogPartsUpdatedEventArgs(string vendorId)
        {
            VendorId = vendorId;
        }

        /// <summary>
        /// Vendor (company) id of the row(s) whose Part data changed. Used
        /// by subscribers to skip refresh when the affected vendor differs
        /// from the active one.
        /// </summary>
        public string VendorId { get; }
    }

    public class CatalogPartsUpdatedEvent : PubSubEvent<CatalogPartsUpdatedEventArgs>
    {

    }

    /// <summary>
    /// Raised when a Finish set changes AND the matching prices have been
    /// persisted (or, in the deferred-save ctx-less editor path, are about
    /// to be persisted as part of the enclosing Part save). Subscribers
    /// (PartsViewModel, FramingSystemEditorViewModel) reload the matching
    /// Parts so switching Company reflects finish-set edits without a
    /// manual refresh.
    /// </summary>
    public class FinishesUpdatedEventArgs
    {
        public FinishesUpdatedEventArgs(bool isJob, string vendorId, bool reloadFinishList)
        {
            IsJob = isJob;
            VendorId = vendorId;
            ReloadFinishList = reloadFinishList;
        }

        /// <summary>
        /// true  = the change came from a job-level finish set (affects only
        ///         already-opened Jobs — switching Company doesn't see them).
        /// false = the change came from a vendor / Dataset finish set
        ///         (visible to subscribers anywhere).
        /// </summary>
        public bool IsJob { get; }

        /// <summary>
        /// Id of the save's ObjectContext.CompanyId — the Company the
        /// finishes belong to. PartsViewModel filters its other-Company
        /// reload on this so that editing e.g. Default's finish set doesn't
        /// refresh the Test Company grid.
        /// </summary>
        public string VendorId { get; }

        /// <summary>
        /// true  = the finish set itself changed (a Finish row was added,
        ///         renamed, or removed) — subscribers should reload the
        ///         finish list as well as the Part prices.
        /// false = only existing Finishes' prices changed — subscribers
        ///         should reload Parts but leave the finish list alone so
        ///         any unsaved new Finish row the user has started typing
        ///         isn't wiped out by the reload.
        /// </summary>
        public bool ReloadFinishList { get; }
    }

    public class FinishesUpdatedEvent : PubSubEvent<FinishesUpdatedEventArgs>
    {

    }
}
