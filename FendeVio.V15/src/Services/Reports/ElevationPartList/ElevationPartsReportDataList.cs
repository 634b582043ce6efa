/*
 * A COM-visible list of elevation parts report data that COM callers reach through its default
 * interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("bb3df707-137e-452b-b154-e8a772b2c028")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationPartsReportDataList))]
    public class ElevationPartsReportDataList : List<ElevationPartsReportData>, IElevationPartsReportDataList
    {
        /// <summary>
        /// Forwards the interface's non-generic enumerator to the list's own, so COM callers
        /// iterate the items in insertion order.
        /// </summary>
        IEnumerator IElevationPartsReportDataList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
