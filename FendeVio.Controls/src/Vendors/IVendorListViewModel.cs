#region using

using System.Runtime.InteropServices;
using FendeVio.Entities;

#endregion

namespace FendeVio.Controls.Vendors {
  /// <summary>
  /// Interface that gives us access to ViewModel Properties and methods
  /// in the VendorListUserControl.
  /// </summary>
  [ComVisible(true)]
  [Guid("82FCE1CA-F156-476C-8133-F77093CDE42F")]
  public interface IVendorListViewModel {
    Catalog SelectedCatalog { get; set; }
    void RefreshCatalogs();
    /// <summary>
    /// Selects the catalog with this id; the chosen catalog is then read through SelectedCatalog.
    /// </summary>
    void SelectCatalog(int id);
  }
}
