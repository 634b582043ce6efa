/*
 * Declares the COM event interface that a cut-list control raises to its IDispatch clients, with
 * each event bound to a fixed DispId. It also declares the enum of update kinds, whose values 0 to
 * 2 fit ItemUpdated's short argument. Late-bound sinks find each event by its DispId, so
 * renumbering an event breaks existing handlers.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("C0EA4D4D-65AC-4EB2-BBD9-73CF676E1536")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CutListControlEvents
    {
        [DispId(3)]
        void ItemUpdated(int id, short cutListUpdateAction);

        [DispId(4)]
        void SelectedItemChanged();

        [DispId(5)]
        void CutListUpdated(bool needsRecompile);

        [DispId(6)]
        void AddCutClicked();

        [DispId(7)]
        void PrintLinealReportClicked();

        [DispId(8)]
        void ExportActionClicked(string exportName);

        [DispId(10)]
        void CloseClicked();

        [DispId(11)]
        void PropertyChanged(string propertyName);

        [DispId(12)]
        void PrintCutListReportClicked();
    }

    public enum CutListUpdateAction
    {
        AddedItem = 0,
        UpdatedItem = 1,
        RemovedItem = 2,
    }
}
