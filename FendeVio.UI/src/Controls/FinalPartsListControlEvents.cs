/*
 * Declares the IDispatch events that a final parts list control raises to COM clients, together
 * with the enum of update kinds.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("B02A164B-178B-4B4F-B121-69B2A5E6BDE0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FinalPartsListControlEvents
    {
        /// <summary>
        /// The short argument has room for the FinalPartsListUpdateAction values 0 to 2 declared
        /// below.
        /// </summary>
        [DispId(3)]
        void ItemUpdated(int id, short FinalPartsListUpdateAction);

        [DispId(4)]
        void SelectedItemChanged();

        [DispId(5)]
        void PrintReportClicked(int reportType);

        [DispId(6)]
        void CloseClicked();

        [DispId(8)]
        void AddHardwareClicked();
    }

    public enum FinalPartsListUpdateAction
    {
        AddedItem = 0,
        UpdatedItem = 1,
        RemovedItem = 2,
    }
}
