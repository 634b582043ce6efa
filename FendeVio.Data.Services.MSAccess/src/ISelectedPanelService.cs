/*
 * Exposes to COM the insert and lookup of SelectedPanel records, with deletion driven by an
 * ElevationCommand rather than an id.
 */
using FendeVio.Entities;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("76e763ec-ec25-4884-a1d6-e58742c6a616")]
    public interface ISelectedPanelService
    {
        void Insert(SelectedPanel selectedPanel);
        [ComVisible(false)]
        IEnumerable<SelectedPanel> FindByElevationId(int jobId);
        void Delete(ElevationCommand elevationCommand);
    }
}
