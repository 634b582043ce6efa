/*
 * Turns a job's compiled cut list and misc parts into parts list report rows.
 * GetAllCutsAndMiscParts first pairs each cut, and each misc part whose part is in the job, with
 * that part and its elevation. GetListItems then groups the pairs by part, length and component,
 * while GetListItemsByElevation also groups by elevation. Each group becomes one row whose
 * quantity is the group's summed quantity rounded up. SortByElevations reorders a finished list by
 * elevation sort index.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Reports.ElevationPartList;
using FendeVio.Utilities;

namespace FendeVio.Services.Reports.JobPartList
{
 [ComVisible(true)]
 [Guid("B2C0757E-2295-42FD-BF3A-EB7677E49CA9")]
 [ClassInterface(ClassInterfaceType.None)]
 [ComDefaultInterface(typeof(IJobPartsReportService))]
 public class JobPartsReportService : IJobPartsReportService
 {
  #region Fields

  private readonly IPartService partService;
  private readonly IJobService jobService;
  private readonly IJobPartService jobPartService;
  #endregion
  #region Constructor

  public JobPartsReportService(IPartService partService, IJobService jobService, IJobPartService jobPartService)
  {
   this.partService = partService;
   this.jobService = jobService;
   this.jobPartService = jobPartService;
  }

  #endregion

  #region Interface Members

  public PartsReportListItems GetListItems(Job job, CutListItems compiledCutListItems,
   MiscPartList compiledMiscParts)
  {
   // One row is produced for each distinct part id, length and component, regardless of elevation.
   var groupedParts = from li in GetAllCutsAndMiscParts(job, compiledCutListItems, compiledMiscParts)
       group li by new {li.PartId, li.Length, li.Component};
   return new PartsReportListItems(
    from g in groupedParts
    select new PartsReportListItem
    {
     // Rows in a group share part id, length and component, so the first entry supplies the part,
     // length text and part type. Quantities are summed first and rounded up once per group, so
     // three entries of 0.4 give 1.2 and then 2.
     Part = g.First().Part,
     Length = g.Key.Length,
     LengthString = g.First().LengthString,
     Quantity = (int) Math.Ceiling(g.Sum(li => li.Quantity)),
     PartType = g.First().PartType
    });
  }

  /// <summary>
  /// Creates a list of items that contains only one record per part per elevation with the total
  /// quantity for the given part location. If part appears more than once per elevation it will only
  /// appear once with the quantity being the sum of the quantities the part appears with. Misc Parts
  /// are also added to this list.
  /// </summary>
  /// <param name="job"></param>
  /// <param name="compiledCutListItems"></param>
  /// <param name="compiledMiscParts"></param>
  /// <returns></returns>
  public PartsReportListItems GetListItemsByElevation(Job job, CutListItems compiledCutListItems,
   MiscPartList compiledMiscParts)
  {
   // Adding Elevation to the key keeps a part used on two elevations as two rows, each with its
   // own summed quantity.
   var groupedParts = from li in GetAllCutsAndMiscParts(job, compiledCutListItems, compiledMiscParts)
       group li by new {li.PartId, li.Length, li.Component, li.Elevation};
   return new PartsReportListItems(
    from g in groupedParts
    let cutItem = g.First()
    select new PartsReportListItem
    {
     Part = g.First().Part,
     Elevation = cutItem.Elevation,
     Length = g.Key.Length,
     LengthString = g.First().LengthString,
     Quantity = (int) Math.Ceiling(g.Sum(li => li.Quantity)),
     PartType = g.First().PartType
    });
  }

  /// <summary>
  /// Builds the flat list that both grouping methods read. Cut entries come first, followed by misc
  /// entries.
  /// </summary>
  private static ElevationPartList.ElevationPartList GetAllCutsAndMiscParts(Job job, CutListItems compiledCutListItems, MiscPartList compiledMiscParts)
  {
   ElevationDictionary jobElevations = job.Elevations.ToDictionary();
   ElevationPartList.ElevationPartList result = new ElevationPartList.ElevationPartList();
   PartDictionary jobParts = job.Parts;
   foreach (CutListItem li in compiledCutListItems)
   {
    ElevationPartListItem item = new ElevationPartListItem();
    // A cut's part and elevation are read by indexer with no existence check, unlike misc parts
    // below.
    item.Part = jobParts[li.PartId];
    item.Elevation = jobElevations[li.ElevationId];
    item.Cut = li;
    result.Add(item);
   }
   foreach (MiscPart mp in compiledMiscParts)
   {
    // A misc part whose part is not in the job is left out of the report entirely.
    if (jobParts.ContainsKey(mp.PartId))
    {
     ElevationPartListItem item = new ElevationPartListItem();
     item.Part = jobParts[mp.PartId];
     // A misc part whose elevation is not found still gets a row, with its elevation left unset.
     if (jobElevations.ContainsKey(mp.ElevationId))
      item.Elevation = jobElevations[mp.ElevationId];
     item.MiscPart = mp;
     result.Add(item);
    }
   }
   return result;
  }

  public PartsReportListItems SortByElevations(PartsReportListItems list)
  {
   // Sorts the list that was passed in and returns that same instance, not a copy.
   list.Sort((i1, i2) => i1.ElevationSortIndex.CompareTo(i2.ElevationSortIndex));
   return list;
  }
  #endregion
 }
}
