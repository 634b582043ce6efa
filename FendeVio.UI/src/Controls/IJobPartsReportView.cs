/*
 * Defines the COM dual interface of a job parts report view. It offers the common display
 * properties and an Initialize that takes the job, the report service and both list generators. It
 * also exposes the read-only part list and group-by-elevation state, along with layout load and
 * save.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Services.Processing;
using FendeVio.Services.Reports.ElevationPartList;
using FendeVio.Services.Reports.JobPartList;

namespace FendeVio.UI.Controls
{
    [Guid("F609DD94-81D9-4B00-87C7-132D5EC53057")]
    public interface IJobPartsReportView
    {
        [DispId(1)]
        bool Visible { get; set; }

        [DispId(2)]
        bool Enabled { get; set; }

        [DispId(3)]
        int ForegroundColor { get; set; }

        [DispId(4)]
        int BackgroundColor { get; set; }

        [DispId(5)]
        Image BackgroundImage { get; set; }

        [DispId(6)]
        void Refresh();

        [DispId(7)]
        void Initialize(Job job, JobPartsReportService jobPartsReportService, CutListGenerator cutListGenerator, MiscPartListGenerator miscPartListGenerator);

        [DispId(8)]
        PartsReportListItems PartList { get; }

        [DispId(9)]
        bool GroupByElevationIsChecked { get; }

        [DispId(10)]
        void LoadLayout();

        [DispId(11)]
        void SaveLayout();
    }
}
