/*
 * Builds the part rows of one elevation in a job and collapses them into report lines.
 * BuildElevationPartsRecordset pairs each of the elevation's cut items and miscellaneous parts
 * with the job's stored part record. GroupListItems then merges rows for the same part, length and
 * component into one line with a summed quantity.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("3c9bd07f-392e-437d-b270-881c46800fe1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationPartsReportService))]
    public class ElevationPartsReportService : IElevationPartsReportService
    {
        private readonly IElevationService elevationService;
        private readonly IPartService partService;
        private readonly IJobService jobService;
        private readonly IJobPartService jobPartService;

        public ElevationPartsReportService(IElevationService elevationService, IPartService partService, IJobService jobService, IJobPartService jobPartService)
        {
            this.elevationService = elevationService;
            this.partService = partService;
            this.jobService = jobService;
            this.jobPartService = jobPartService;
        }

        /// <summary>
        /// Cut rows come first, then misc part rows, each in the order found. First throws if the
        /// job has no elevation with this id, and ToDictionary throws if two job parts share a
        /// PartID. The indexer throws if a cut or misc part refers to a part that is not stored for
        /// the job.
        /// </summary>
        public ElevationPartList BuildElevationPartsRecordset(Job job, int elevationId, CutListItems compiledCutListItems, MiscPartList compiledMiscParts)
        {
            var elevation = job.Elevations.First(e => e.Id == elevationId);
            var cutItemsForElevation = compiledCutListItems.FindAll(c => c.ElevationId == elevationId);
            // The parts are keyed by PartID so that each row's part lookup is a dictionary hit
            // rather than a search.
            var jobParts = jobPartService.FindByJobId(job.Id).ToDictionary(jp => jp.PartID);
            var miscPartsForElevation = compiledMiscParts.FindAll(mp => mp.ElevationId == elevationId);
            var list = new ElevationPartList();
            foreach (var cut in cutItemsForElevation)
            {
                var listItem = new ElevationPartListItem();
                listItem.Part = jobParts[cut.PartId];
                listItem.Elevation = elevation;
                listItem.Cut = cut;
                list.Add(listItem);
            }
            foreach (var mp in miscPartsForElevation)
            {
                var listItem = new ElevationPartListItem();
                listItem.Part = jobParts[mp.PartId];
                listItem.Elevation = elevation;
                listItem.MiscPart = mp;
                list.Add(listItem);
            }
            return list;
        }

        /// <summary>
        /// For example, two rows for part 7 at length 48 with component "Head" and quantities 0.5
        /// and 0.75 become one line of quantity 2, since the sum 1.25 is rounded up. Part,
        /// LengthString and PartType come from the group's first row. Elevation is left unset here,
        /// so each line's ElevationName reads "(Manual Adjustments)".
        /// </summary>
        public PartsReportListItems GroupListItems(ElevationPartList list)
        {
            PartsReportListItems partsReportListItems = new PartsReportListItems(list.GroupBy(li => new { li.PartId, li.Length, li.Component })
                .Select(g => new PartsReportListItem
                {
                    Part = g.First().Part,
                    Length = g.Key.Length,
                    LengthString = g.First().LengthString,
                    Quantity = (int)Math.Ceiling(g.Sum(li => li.Quantity)),
                    PartType = g.First().PartType
                }));

            return partsReportListItems;
        }
    }
}
