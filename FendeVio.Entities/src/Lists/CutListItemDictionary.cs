/*
 * Holds cut list items keyed by an integer and exposed to COM. Items() turns the values into a
 * plain cut list for callers that need a list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    [ComVisible(true)]
    [Guid("76C389CF-86B3-4E2F-B30D-DE55FFBC6E97")]
    public interface ICutListItemDictionary
    {
        CutListItems Items();
        void Add(int panel, CutListItem item);
        bool ContainsKey(int panel);
        CutListItem this[int index] { get; set; }

    }

    [ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("1C2E3886-2010-4C6B-8BF8-0B00D83C8580")]
    public class CutListItemDictionary : Dictionary<int, CutListItem>, ICutListItemDictionary
    {
        public CutListItems Items()
        {
            // Makes a new list from the values as they are now, in the dictionary's enumeration
            // order. Items added to the dictionary later do not appear in it.
            return new CutListItems(this.Values);
        }
    }
}
