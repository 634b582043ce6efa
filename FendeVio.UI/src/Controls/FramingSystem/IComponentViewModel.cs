/*
 * Presents a component as a COM-visible collection of ComponentPartViewModel items with an integer
 * indexer and Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace FendeVio.UI.Controls.FramingSystem
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("C6CB8DA1-9C3E-48CA-B87C-597E58F72C68")]
    public interface IComponentViewModel
    {
        int ComponentId { get; set; }
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM, which lets COM clients enumerate the parts with For Each.
        /// </summary>
        [DispId(-4)]
        IEnumerator GetEnumerator();
        ComponentPartViewModel this[int i] { get; set; }
        void Add(ComponentPartViewModel item);
    }
}
