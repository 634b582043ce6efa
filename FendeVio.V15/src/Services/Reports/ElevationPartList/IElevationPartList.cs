/*
 * COM list of elevation part list items with the -4 enumerator; SortBy takes property names as a
 * by-ref string array and returns an ElevationPartList.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [Guid("bbe53e4d-64b9-4f98-a120-adb66f23c999")]
    [ComVisible(true)]
    public interface IElevationPartList {
	    int Count { get; }
	    void Add(ElevationPartListItem li);
	    bool Remove(ElevationPartListItem li);
	    void RemoveAt(int index);
	    [DispId(-4)]
		IEnumerator GetEnumerator();
	    ElevationPartListItem this[int index] { get; set; }
	    ElevationPartList SortBy(ref string[] properties);
    }
}
