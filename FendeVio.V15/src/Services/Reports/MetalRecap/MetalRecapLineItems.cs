/*
 * A list of metal recap rows with a COM-facing interface. It can start empty or be filled from any
 * sequence, and the interface's enumerator is the list's own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.MetalRecap
{
 [ComVisible(true)]
 [Guid("A1A9F3DC-C2FC-496B-A1CE-3FE430E6FB70")]
 [ClassInterface(ClassInterfaceType.None)]
 [ComDefaultInterface(typeof(IMetalRecapLineItems))]
 public class MetalRecapLineItems : List<MetalRecapLineItem>, IMetalRecapLineItems
 {
  public MetalRecapLineItems() : base(){}
  public MetalRecapLineItems(IEnumerable<MetalRecapLineItem> items) : base(items){}

  IEnumerator IMetalRecapLineItems.GetEnumerator()
  {
   return GetEnumerator();
  }
 }
}
