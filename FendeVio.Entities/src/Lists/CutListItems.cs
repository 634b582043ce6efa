/*
 * Holds an elevation's cut list lines, exposed to COM. It can remove lines by elevation, label and
 * part, re-key them by record number, and produce the final list for output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace FendeVio.Entities.Lists
{
    [ComVisible(true)]
    [Guid("0AF2E014-10BD-4FAB-8DEE-CAD255E1E882")]
    public interface ICutListItems
    {
        void Add(CutListItem item);
        bool Remove(CutListItem item);
        int Count { get; }
        void RemoveAt(int index);
        void RemoveAll(int elevationId, string label, int partId);
        CutListItem this[int index] { get; set; }
        [DispId(-4)]
        IEnumerator GetEnumerator();
        CutListItemDictionary ToDictionary();
        CutListItems GetFinalCutList();
    }

    [ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("A9449947-C592-4DEA-B40B-5C13058AC116")]
    public class CutListItems : List<CutListItem>, ICutListItems
    {
        public CutListItems()
        {
        }

        public CutListItems(IEnumerable<CutListItem> cutListItems):base(cutListItems)
        {
        }


        /// <summary>
        /// Gives COM callers the list's own enumerator as a non-generic IEnumerator.
        /// </summary>
        IEnumerator ICutListItems.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void RemoveAll(int elevationId, string label,int partId)
        {
            // A line is removed only when all three values match: elevation id, part id and label.
            // Every such line goes, not just the first.
            RemoveAll(cli => cli.ElevationId == elevationId && cli.PartId == partId && cli.Label == label);
        }

        //...................................................................................
        public CutListItemDictionary ToDictionary()
        //...................................................................................
        {
            var result = new CutListItemDictionary();
            foreach (var item in this)
            {
                // Dictionary.Add throws ArgumentException if two lines share a RecordNumber, so
                // record numbers must be unique.
                result.Add(item.RecordNumber, item);
            }
            return result;
        }

        /// <summary>
        /// Not to include the 0-quantity lines
        /// </summary>
        public CutListItems GetFinalCutList()
        {
            // Drops lines whose quantity or cut length is zero or less, then sorts by part id and,
            // within a part, puts the longest cut first. For example, part 7 with lengths 48 and
            // 72 gives 72 then 48. The result is a new list, the original keeps its order, and the
            // lines themselves are the same objects.
            return new CutListItems(this.Where(c => c.Quantity > 0 && c.CutLengthNumber > 0)
                .OrderBy(c => c.PartId).ThenByDescending(c => c.CutLengthNumber));
        }
    }
}
