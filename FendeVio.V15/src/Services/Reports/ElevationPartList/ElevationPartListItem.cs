/*
 * A COM-visible elevation part row that adds its elevation's id, its name and a finish label to
 * the job part report item it extends. ElevationId and ElevationName need Elevation to be set.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Services.Reports.JobPartList;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("9788fafc-f053-45c5-8a9d-36ba4475d8dd")]
    public class ElevationPartListItem : JobPartsReportItem, IElevationPartListItem
    {
        public Elevation Elevation { get; set; }
        public int ElevationId => Elevation.Id;
        public string ElevationName => Elevation.Name;

        /// <summary>
        /// Returns "N/A" when the component contains "Vinyl" or "Gasket" (case-sensitive) or the
        /// part type is "Clip"; for example, a "Vinyl Glazing Bead" component gives "N/A". Every
        /// other row gives the elevation's finish color.
        /// </summary>
        public string ElevationFinish
        {
            get { 
                var comp = Component;
                if (comp.Contains("Vinyl") || comp.Contains("Gasket") || PartType == "Clip") 
                { 
                    return "N/A";
                }
                else
                { 
                    return Elevation.FinishColor;
                }
            }
        }
    }
}
