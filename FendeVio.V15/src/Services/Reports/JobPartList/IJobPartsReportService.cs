/*
 * Builds parts report items for a job from the compiled cut and misc lists, either whole or by
 * elevation, and sorts items by elevations.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Reports.ElevationPartList;

namespace FendeVio.Services.Reports.JobPartList
{
    [Guid("7ee9f1d2-83aa-47fe-a542-68d719a9b9ff")]
    [ComVisible(true)]
    public interface IJobPartsReportService
    {
        PartsReportListItems GetListItems(Job job, CutListItems compiledCutListItems, MiscPartList compiledMiscParts);
        PartsReportListItems GetListItemsByElevation(Job job, CutListItems compiledCutListItems, MiscPartList compiledMiscParts);
        /// <summary>
        /// Takes and returns PartsReportListItems, so it accepts the output of either builder
        /// above.
        /// </summary>
        PartsReportListItems SortByElevations(PartsReportListItems list);
    }
}
