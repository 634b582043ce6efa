/*
 * Defines the COM dual interface of an entrances report view: the common display properties, an
 * Initialize that takes a job and a FileService, and RefreshReport.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Services;

namespace FendeVio.UI.Controls
{
    [Guid("6135C28F-5590-4FF6-83F8-2C0241879F13")]
    public interface IEntrancesReportView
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
        void Initialize(Job job, FileService fileService);

        [DispId(8)]
        void RefreshReport();
    }
}
