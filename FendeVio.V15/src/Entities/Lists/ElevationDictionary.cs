/*
 * A COM-visible dictionary mapping integer ids to elevations, filled by
 * ElevationList.ToDictionary.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    [ComVisible(true)]
    [Guid("6B6A662A-3677-405E-8625-477877417230")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ElevationDictionary : Dictionary<int, Entities.Elevation>, IElevationDictionary
    {
    }
}
