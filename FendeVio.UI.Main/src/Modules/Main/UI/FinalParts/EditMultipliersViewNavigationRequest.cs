/*
 * Checks and carries the part ids, vendor and scope that EditMultipliersViewModel reads on
 * navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    /// <summary>
    /// Carries the selected parts, vendor and scope into EditMultipliersViewModel; Catalog scope is
    /// the default.
    /// </summary>
    public class EditMultipliersViewNavigationRequest
    {

        public EditMultipliersViewNavigationRequest(IEnumerable<string> partIds, string vendorId, ObjectScope scope = ObjectScope.Catalog)
        {
            // InMemory is refused here, so the view model never receives it through this request.
            if (scope is ObjectScope.InMemory)
                throw new NotSupportedException("InMemory scope is not supported by the EditMultipliersView");

            // A null id fails here, before the view model tries to match ids against the job's
            // parts.
            if (partIds.Any(id => id == null))
                throw new ArgumentException("1 or more part IDs were null.");

            // The sequence is stored as given and is enumerated again by the view model.
            PartIds = partIds ?? throw new ArgumentNullException(nameof(partIds));
            VendorId = vendorId;
            Scope = scope;
        }

        public IEnumerable<string> PartIds { get; }
        public string VendorId { get; }
        public ObjectScope Scope { get; }
    }
}
