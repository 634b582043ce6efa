/*
 * Declares the IDispatch events that an entrances report view raises to COM clients: a close
 * event, plus edit requests that carry the id of the door frame or the door.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("A668C0A1-9C28-46C5-928F-B3051E211F41")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface EntrancesReportViewEvents
    {
        [DispId(2)]
        void CloseClicked();

        [DispId(3)]
        void EditDoorFrameClicked(int doorFrameId);

        [DispId(4)]
        void EditDoorClicked(int doorId);
    }
}
