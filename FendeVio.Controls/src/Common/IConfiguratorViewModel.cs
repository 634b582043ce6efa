/*
 * Contract a configurator view model offers for opening CAD views, editing detail files, holding
 * the current part and system id, and finding parts by number.
 */
#region using

using FendeVio.Controls.FramingSystems;
using FendeVio.Entities;

#endregion

namespace FendeVio.Controls.Common {
  public interface IConfiguratorViewModel {
    void OpenCadViewer(
      ComponentQuickViewModel componentQuickViewModel);

    void EditCadDetail(string detailFilePath);
    ComponentPartViewModel CurrentComponentPart { get; set; }
    int SystemId { get; set; }
    void HandleUserEnteredNewPart(string partNumber);
    Part FindPart(string partNumber);
  }
}
