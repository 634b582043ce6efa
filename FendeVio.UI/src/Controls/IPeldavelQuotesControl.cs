/*
 * Defines the COM dual interface of a quotes control: the common display properties and a settable
 * Job.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.UI.Controls
{
    [Guid("416DCB0E-E04B-4FD0-8E45-10AE5341E1AE")]
    public interface IPeldavelQuotesControl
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
    }
}
