/*
 * A list of lineal report rows that also implements a COM-facing interface, so COM clients can
 * enumerate it through that interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.LinealReport
{
 [ComVisible(true)]
 [Guid("B7D3C860-3C9B-43B9-B6A7-EBEECCA55A39")]
 [ClassInterface(ClassInterfaceType.None)]
 [ComDefaultInterface(typeof(ILinealReportLineItems))]
 public class LinealReportLineItems : List<LinealReportLineItem>, ILinealReportLineItems
 {
  /// <summary>
  /// Explicit implementation that returns the list's own enumerator for the interface's non-generic
  /// GetEnumerator.
  /// </summary>
  IEnumerator ILinealReportLineItems.GetEnumerator()
  {
   return GetEnumerator();
  }
 }
}
