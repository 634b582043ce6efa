/*
 * Builds the lineal report rows for a job. Misc parts are totalled per part and priced per unit.
 * Cut list items are totalled into whole linear feet per part and priced per foot. Both kinds are
 * then sorted together by source table and part number. Each call rebuilds the finishes field from
 * the job's finishes, or from every finish when the job has none, and uses it to pick each part's
 * finish. Parts not found in the job are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Processing;
using FendeVio.Utilities;

namespace FendeVio.Services.Reports.LinealReport
{
 [ComVisible(true)]
 [Guid("75fae9dc-83b6-472d-bda5-b482e7ceb718")]
 [ClassInterface(ClassInterfaceType.None)]
 public class LinealReportService : ILinealReportService
 {
  #region Fields
  private readonly IAppService appService;
  private readonly IFinishService finishService;
  private Dictionary<string, Finish> finishes;
  #endregion
  #region Constructor

  public LinealReportService(IAppService appService, IFinishService finishService)
  {
   this.appService = appService;
   this.finishService = finishService;
  }

  #endregion
  #region Interface Members
  public LinealReportLineItems GenerateReportLineItems(Job job, CutListItems compiledCutListItems, MiscPartList compiledMiscParts)
  {
   // Sets the part number format from the catalog database path before GetFullPartNumber builds
   // part numbers below.
   ReportHelpers.SetPartNumberFormatForDb(appService.CatalogConnection.GetDatabaseFilePath());
   LinealReportLineItems result = new LinealReportLineItems();
   PartDictionary partDictionary = job.Parts;
   List<Finish> projectFinishes = job.Finishes.Count > 0 ? job.Finishes : finishService.Find();
   // ToDictionary throws if two finishes share a name.
   finishes = projectFinishes.ToDictionary(f => f.Name);
   Finish jobFinish;
   // An unknown default finish falls back to the first finish; First throws when there are no
   // finishes at all.
   if (finishes.ContainsKey(job.DefaultFinish))
    jobFinish = finishes[job.DefaultFinish];
   else
    jobFinish = projectFinishes.First();

   // Misc quantities are summed per part before rounding up, so 0.5 and 0.75 give 1.25 and then 2.
   var miscGroupData = from mp in compiledMiscParts
        group mp by mp.PartId into g
        select new {PartId = g.Key, Quantity = g.Sum(mp => mp.Quantity)};
   foreach (var miscItem in miscGroupData)
   {
    Part part;
    partDictionary.TryGetValue(miscItem.PartId, out part);
    if (part == null)
     continue;
    // The misc price finish is chosen in this order: the job finish by name, then any finish with
    // a nonzero price, then the first finish, then a zero-priced placeholder named None.
    PartFinish partFinish = part.Finishes
     .FirstOrDefault(f => f.FinishName == jobFinish.Name);
    if (partFinish == null)
     partFinish = part.Finishes
     .FirstOrDefault(f => f.UnitPrice.GetValueOrDefault() != 0);
    if (partFinish == null)
     partFinish = part.Finishes.FirstOrDefault();
    if (partFinish == null)
     partFinish = new PartFinish {FinishName = "None", Index = -1, UnitPrice = 0};
    // A finish name that is not among the loaded finishes yields an empty Finish for building the
    // part number.
    Finish finish = finishes.ContainsKey(partFinish.FinishName)
     ? finishes[partFinish.FinishName]
     : new Finish();
    LinealReportLineItem li = new LinealReportLineItem
    {
     PartNumber = ReportHelpers.GetFullPartNumber(part, finish, 0),
     Description = part.Description,
     Quantity = (int)Math.Ceiling(miscItem.Quantity),
     PricePerUnit = partFinish.UnitPrice != null ? partFinish.UnitPrice.Value : 0,
     Finish = partFinish.FinishName,
     Multiplier = part.Multiplier,
     FromTable = part.PartType
     ,JobName = job.Name
    };
    result.Add(li);
   }

   // Each cut contributes its length times its quantity, so 3 cuts of 40 inches add 120 inches.
   var cutGroupData = from c in compiledCutListItems
       group c by c.PartId into g
       select new {PartId = g.Key, TotalLength = g.Sum(c => c.CutLengthNumber*c.Quantity)};
   foreach (var cutItem in cutGroupData)
   {
    Part part;
    partDictionary.TryGetValue(cutItem.PartId, out part);
    if (part == null)
     continue;
    // Cuts match the job finish by index rather than by name, and fall back to the first finish or
    // to a placeholder named None with index -1.
    PartFinish partFinish = part.Finishes
     .FirstOrDefault(pf => pf.Index == jobFinish.Index);
    if (partFinish == null)
    {
     partFinish = part.Finishes.FirstOrDefault();
     if (partFinish == null)
     {
      partFinish = new PartFinish();
      partFinish.FinishName = "None";
      partFinish.Index = -1;
     }
    }
    Finish finish;
    finishes.TryGetValue(partFinish.FinishName, out finish);
    // Quantity is whole feet rounded up, so 130 inches gives 10.83 and then 11. The stick price is
    // divided by the stock length in feet, which defaults to 288 inches, so a 144-inch stick
    // priced at 60 gives 5 per foot.
    LinealReportLineItem li = new LinealReportLineItem
    {
     PartNumber = part.PartNumber.Trim(),
     Description = part.Description.Trim(),
     Quantity = (int) Math.Ceiling(cutItem.TotalLength/(12*1d)),
     PricePerUnit =
      // Price 10' stick at 10', 20' at 20'
      part.GetPriceOrDefault(partFinish.Index)/(decimal)((part.StockLength > 0 ? part.StockLength : 288)/12d),

     Finish = partFinish.FinishName,
     Multiplier = part.Multiplier,
     FromTable = part.PartType
     ,JobName = job.Name
    };
    result.Add(li);
   }
   // Rows with no part type are filed under Misc, so the sort below always has a non-blank table
   // name to compare.
   result.ForEach(i =>
   {
    if (string.IsNullOrWhiteSpace(i.FromTable))
    {
     i.FromTable = "Misc";
    }
   });
   // Orders rows by source table, then by part number, using culture-sensitive string comparison.
   result.Sort((i1, i2) =>
   {
    int result1 = i1.FromTable.CompareTo(i2.FromTable);
    if (result1 == 0)
     return i1.PartNumber.CompareTo(i2.PartNumber);
    return result1;
   });
   return result;
  }
  #endregion
 }
}
