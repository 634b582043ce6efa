using System;
using System.Runtime.InteropServices;
using System.Windows;
using FendeVio.Entities;

namespace FendeVio.Controls.CopyToCatalogService
{
    /// <summary>
    /// Class should only be used for copying a job to catalog using
    /// random access, since DB objects cannot be passed as dialog results.
    /// If passing a catalog object as a dialog result, use
    /// again the FendeVio.Entities.Catalog object
    /// Also, this class is ComVisible because it cannot be a WPF type.
    /// </summary>
    [ComVisible(true)]
    [Guid("F4A5ECDE-C0EF-4521-8F23-6CF3A6E94D69")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CopyToCatalogResult
    {
        /// <summary>
        /// Only a successful copy that opens the job fills TargetCatalog and TargetJobId; otherwise
        /// they stay null and 0.
        /// </summary>
        public CopyToCatalogResult(bool JobCopiedSuccessfully, Catalog TargetCatalog = null, int TargetJobId = 0, bool StartChangeFrameAction = false)
        {
            this.JobCopiedSuccessfully = JobCopiedSuccessfully;
            this.TargetCatalog = TargetCatalog;
            this.TargetJobId = TargetJobId;
            this.StartChangeFrameAction = StartChangeFrameAction;
        }

        /// <summary>
        /// Wheter the copy job completed.
        /// </summary>
        public bool JobCopiedSuccessfully { get; private set; } = false;

        /// <summary>
        /// Whether to start the change frame action.
        /// </summary>
        public bool StartChangeFrameAction { get; private set; } = false;

        /// <summary>
        /// Gets the target catalog.
        /// </summary>
        public Catalog TargetCatalog { get; private set; } = null;

        /// <summary>
        /// Gets the target job ID.
        /// </summary>
        public int TargetJobId { get; private set; } = 0;
    }
}
