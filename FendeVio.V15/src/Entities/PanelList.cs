/*
 * A COM-visible list of panel records that COM callers can enumerate without generics.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(true)]
    [Guid("236ECE26-735D-4A0F-93B8-286084A39897")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PanelList : List<MetaPanel>, IPanelList
    {
        /// <summary>
        /// Explicit interface member returning the list's own enumerator for COM.
        /// </summary>
        System.Collections.IEnumerator IPanelList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
