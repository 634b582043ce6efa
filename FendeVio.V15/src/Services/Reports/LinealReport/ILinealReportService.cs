/*
 * Generates lineal report line items for a job from its compiled cut and misc part lists.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.LinealReport
{
    [Guid("76d768a0-b35d-4946-8ef7-92a712931cbc")]
    [ComVisible(true)]
    public interface ILinealReportService
    {
        LinealReportLineItems GenerateReportLineItems(Job job, CutListItems compiledCutListItems, MiscPartList compiledMiscParts);

    }
}
