/*
 * Declares the IDispatch event interface of an elevation drawing control: a click, a double click,
 * and a tool strip item click that carries the item's name, each at a fixed DispId.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("94E382F9-AF11-48FF-B848-D3DF256C53D8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ElevationDrawingControlEvents
    {
        [DispId(1)]
        void Click();

        [DispId(2)]
        void DblClick();

        [DispId(3)]
        void ToolStripItemClicked(string itemName);
    }
}
