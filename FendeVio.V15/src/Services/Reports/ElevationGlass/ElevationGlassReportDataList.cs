/*
 * A COM-visible list of elevation glass report data that COM callers reach through its default
 * interface. That interface's enumerator is forwarded to the list's own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationGlass
{
    [ComVisible(true)]
    [Guid("DB9D830C-9EF7-4FB5-A7E9-5211014758FA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationGlassReportDataList))]
    public class ElevationGlassReportDataList : List<ElevationGlassReportData>, IElevationGlassReportDataList
    {
        /// <summary>
        /// This explicit implementation makes the interface's non-generic enumerator walk the list
        /// in insertion order.
        /// </summary>
        IEnumerator IElevationGlassReportDataList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
