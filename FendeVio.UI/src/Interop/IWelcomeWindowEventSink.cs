/*
 * Declares an IDispatch sink with one method that takes a form name; because it has no DispId
 * attribute, interop assigns its dispatch id by default.
 */
using System.Runtime.InteropServices;

namespace Interop
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("af37e658-88ce-43da-937b-2734b70cf0a1")]
    public interface IWelcomeWindowEventSink
    {
        void OpenFormRaised(string formName);
    }
}
