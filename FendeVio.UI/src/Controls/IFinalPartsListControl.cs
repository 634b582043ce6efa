/*
 * Defines the COM dual interface of a final parts list control. Beyond the common display
 * properties, it exposes the job, the misc and job part services, the selected misc part and the
 * report part list as settable properties, plus a read-only MiscPartList. Initialize takes
 * fourteen arguments in one call: the services, the job, the optimized stock list, the user and a
 * database file path. SelectPart picks a part by its part number string.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services;
using FendeVio.Services.Mappers;
using FendeVio.Services.Processing;
using FendeVio.Services.Reports.FinalParts;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.UI.Controls
{
    [Guid("15A7C883-F0A8-401B-A12D-FC4D3BA0F501")]
    public interface IFinalPartsListControl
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
        Job Job { get; set; }

        [DispId(9)]
        MiscJobPartService MiscJobPartService { get; set; }

        [DispId(10)]
        MiscPart SelectedItem { get; set; }

        [DispId(11)]
        void DeleteSelectedItems();

        [DispId(12)]
        void LoadLayout();

        [DispId(13)]
        void SaveLayout();

        [DispId(14)]
        JobPartService JobPartService { get; set; }

        [DispId(15)]
        FinalPartsReportItems ReportPartList { get; set; }

        [DispId(16)]
        void Initialize(MiscPartListGenerator miscPartListGenerator, FinalPartsService finalPartsService, Job job, StockListItems optimizedStocks, FinishService finishService, FileService fileService, VendorService vendorService, PartTypeService partTypeService, PartService partService, JobService jobService, FormNavigationService formNavigationService, User user, JobMapper jobMapper, string dbFilePath);

        /// <summary>
        /// Read-only, unlike the other list and service members of this interface.
        /// </summary>
        [DispId(17)]
        MiscPartList MiscPartList { get; }

        [DispId(18)]
        void SelectPart(string partNumber);
    }
}
