/*
 * Stages of a catalog list item: available, downloading, unzipping, then ready.
 */
namespace FendeVio.Controls.Vendors {
  public enum CatalogListItemState {
    Available = 0,
    Downloading = 1,
    Unzipping = 2,
    Ready = 3
  }
}
