/*
 * Declares the single IDispatch event that a quotes control raises when its close action is
 * clicked.
 */
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("F93BECAF-81A7-4411-959E-E7574E1EAE63")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PeldavelQuotesControlEvents
    {
        [DispId(1)]
        void CloseClicked();
    }
}
