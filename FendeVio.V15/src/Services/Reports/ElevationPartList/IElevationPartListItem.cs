/*
 * Report row for one elevation part: settable Job, Part, Cut, MiscPart and Elevation, plus
 * get-only job, elevation and part details, length, quantity and cost.
 */
using System;
using System.Runtime.InteropServices;

using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [Guid("09cfb19f-bb2c-456e-a768-df27a962ea4b")]
    [ComVisible(true)]
    public interface IElevationPartListItem
    {
        Job Job { get; set; }
        Part Part { get; set; }
        CutListItem Cut { get; set; }
        MiscPart MiscPart { get; set; }
        Elevation Elevation { get; set; }

        int ElevationId { get; }
        string ElevationName { get; }
        string ElevationFinish { get; }

        string JobName { get; }
        int JobId { get; }
        int PartId { get; }

        string PartNumber { get; }
        string Description { get; }
        string PartType { get; }
        string Component { get; }
        string LengthString { get; }
        double Length { get; }
        float Quantity { get; }

        /// <summary>
        /// Cost is a decimal without MarshalAs, so COM gets the default decimal marshalling, not
        /// the Currency form used for the glass total.
        /// </summary>
        decimal Cost { get; }
    }
}
