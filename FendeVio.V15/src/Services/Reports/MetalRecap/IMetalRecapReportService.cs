/*
 * Generates metal recap line items for a job from its compiled cut list alone, with no misc parts.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.MetalRecap
{
    [Guid("d754b383-d412-4857-b64f-95e4305c4929")]
    [ComVisible(true)]
    public interface IMetalRecapReportService
    {
        MetalRecapLineItems GenerateReportLineItems(Job job, CutListItems compiledCutListItems);
    }
}
