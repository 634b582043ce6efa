using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using FendeVio.CommonModels;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Parts
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class PartDetailsNavigationRequest
    {
        public string PartId { get; set; }

        public string VendorId { get; set; }

        public ModificationMode Mode { get; set; }

        public ObservableCollection<DropdownItem> PartTypes { get; set; }

        public bool IsMasterSystem { get; set; }

        public string PartNumber { get; set; }

        public bool IsCopy { get; private set; }

        /// <summary>A new part's type, set over the session defaults (null keeps them).</summary>
        public string DefaultPartType { get; set; }

        /// <summary>A new part's handling, set over the session defaults (null keeps them).</summary>
        public FendeVio.Models.PartHandling? DefaultHandling { get; set; }

        /// <summary>
        /// Rejects creating a part outside the master system: Create with isMasterSystem false
        /// throws ArgumentException, while Create with true, or any other mode with false, is
        /// accepted. PartNumber is always cleared.
        /// </summary>
        public PartDetailsNavigationRequest(string vendorId, ModificationMode mode, ObservableCollection<DropdownItem> partTypes, bool isMasterSystem, string partId = null, bool isCopy = false)
        {
            if (mode == ModificationMode.Create && !isMasterSystem)
            {
                throw new ArgumentException("Cannot create a new Job Part. New parts must be first created in the catalog. Change the ModificationMode or isMasterSystem");
            }

            VendorId = vendorId;
            PartId = partId;
            Mode = mode;
            PartTypes = partTypes;
            IsMasterSystem = isMasterSystem;
            PartNumber = null;
            IsCopy = isCopy;
        }

        /// <summary>
        /// Shortcut for creating a catalog part, optionally prefilled with a part number. Mode is
        /// fixed to Create and IsMasterSystem to true, PartTypes stays null and IsCopy false.
        /// </summary>
        public PartDetailsNavigationRequest(string vendorId, string partNumber = null)
        {
            VendorId = vendorId;
            PartNumber = partNumber;
            PartId = null;
            Mode = ModificationMode.Create;
            PartTypes = null;
            IsMasterSystem = true;
        }
    }
}
