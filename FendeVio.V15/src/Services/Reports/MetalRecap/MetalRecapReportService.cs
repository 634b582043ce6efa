/*
 * Builds metal recap rows by grouping cut list items by part, cut length and stock length. Each
 * row then gets its part number, description, a fallback stock length and a fractional length text
 * from the job's parts. Rows are sorted by part number, with the longest cuts first.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Utilities;

namespace FendeVio.Services.Reports.MetalRecap
{
 [ComVisible(true)]
 [Guid("C211D90A-94E3-407D-BC4F-FF9A605E5D2F")]
 [ClassInterface(ClassInterfaceType.None)]
 public class MetalRecapReportService : IMetalRecapReportService
 {
  public MetalRecapLineItems GenerateReportLineItems(Job job, CutListItems compiledCutListItems)
  {
   Fract fract = new Fract();
   PartDictionary partDictionary = job.Parts;
   var grouped = from i in compiledCutListItems
       group i by new { i.PartId, i.CutLengthNumber, i.StockLength } into g
       select new MetalRecapLineItem
       {
        // Cut quantities are summed across the group, while StockQuantity is taken from the
        // group's first cut and is not summed.
        PartId = g.Key.PartId,
        Length = g.Key.CutLengthNumber,
        StockLength = (float)g.Key.StockLength,
        Quantity = g.Sum(cli => cli.Quantity),
        StockQuantity = g.First().StocksRequired
       };
   var list = grouped.ToList();
   foreach (var li in list)
   {
    Part part = partDictionary[li.PartId];
    li.PartNumber = part.PartNumber;
    li.Description = part.Description;
    // A stock length of zero or less on the cuts is replaced by the part's stock length, or by 288
    // inches when that is zero.
    if (li.StockLength <= 0)
    {
     li.StockLength = part.StockLength != 0
      ? part.StockLength
      : 288f; // Default to 24' (288") if null, not set
    }
    li.LengthString = fract.MakeFraction(li.Length);
   }
   list.Sort
    (
     (i1, i2) =>
     {
      int result = i1.PartNumber.CompareTo(i2.PartNumber);
      if (result != 0)
       return result;
      // Comparing i2 to i1 puts longer cuts first within the same part number.
      return i2.Length.CompareTo(i1.Length);
     }
    );
   return new MetalRecapLineItems(list);
  }
 }
}
