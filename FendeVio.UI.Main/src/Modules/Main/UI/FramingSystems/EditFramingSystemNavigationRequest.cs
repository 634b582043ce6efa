/*
 * Holds the arguments for an edit request on a framing system after checking that they fit
 * together. The constructor rejects a null vendor id, creating in the Job scope, any scope other
 * than Catalog or Job, and an elevation context outside the Job scope. It then copies each
 * argument into a property; only ParentToaster, NewAssembly and TabIndex can be changed
 * afterwards.
 */
using System;
using ToastNotifications;
using FendeVio.UI.Common.UI;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class EditFramingSystemNavigationRequest
    {
        public string VendorId { get; }
        public ModificationMode Mode { get; }
        public ObjectScope TargetScope { get; }
        public string? FrameId { get; }
        public VendorObjectCopySource CopySource { get; }
        public bool? IsPredefined { get; }
        public Notifier? ParentToaster { get; set; }
        public AssemblyType? NewAssembly { get; set; }
        public int TabIndex { get; internal set; }
        public Elevation? ElevationContext { get; }

        public EditFramingSystemNavigationRequest(string vendorId, ModificationMode mode, ObjectScope targetScope, string? frameId = null, VendorObjectCopySource copySource = VendorObjectCopySource.None, bool? isPredefined = null, Notifier? editorToaster = null, AssemblyType? newAssembly = null, int? tabIndex = null, Elevation? elevationContext = null)
        {
            if (vendorId == null)
            {
                throw new ArgumentNullException(nameof(vendorId));
            }

            // This check runs before the scope check, so Create with Job fails with this message
            // rather than "Invalid target scope". An empty vendor id passes, since only null is
            // rejected above.
            if (mode == ModificationMode.Create && targetScope == ObjectScope.Job)
            {
                throw new InvalidOperationException("Cannot create a new framing system in the job scope");
            }

            if (targetScope != ObjectScope.Catalog && targetScope != ObjectScope.Job)
            {
                throw new InvalidOperationException("Invalid target scope");
            }

            if (elevationContext != null && targetScope != ObjectScope.Job)
            {
                throw new InvalidOperationException("Cannot set elevation context unless targetScope is job");
            }

            VendorId = vendorId;
            Mode = mode;
            TargetScope = targetScope;
            FrameId = frameId;
            CopySource = copySource;
            IsPredefined = isPredefined;
            ParentToaster = editorToaster;
            NewAssembly = newAssembly;
            // A missing tab index is stored as -1, e.g. null gives -1 and 2 gives 2.
            if (tabIndex.HasValue)
            {
                TabIndex = tabIndex.Value;
            }
            else
            {
                TabIndex = -1;
            }

            ElevationContext = elevationContext;
        }
    }
}
