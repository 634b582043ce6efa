/*
 * Builds one elevation's part list from a job, an elevation id and the compiled cut and misc
 * lists, and groups such a list into report items.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [Guid("4fd37524-23d7-414a-9288-4f4698e9251b")]
    [ComVisible(true)]
    public interface IElevationPartsReportService
    {
        ElevationPartList BuildElevationPartsRecordset(Job job, int elevationId, CutListItems compiledCutListItems, MiscPartList compiledMiscParts);
        PartsReportListItems GroupListItems(ElevationPartList list);
    }
}
