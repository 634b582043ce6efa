/*
 * Exposes the elevation cut list host as a dual COM interface, callable through the vtable or late
 * by DispIds 1 to 11. DispIds 1 to 6 match the appearance members of the other host interfaces;
 * the rest take a KernelProxy, open an elevation by integer id and refresh its data and cuts.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FendeVio.UI.Forms;
namespace FendeVio.UI.Controls.Editor
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("b2ea2fa2-caa7-4737-89e9-2d570e1639cb")]
    public interface IElevationCutListViewHost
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
        System.Drawing.Image BackgroundImage { get; set; }

        [DispId(6)]
        void Refresh();



        [DispId(7)]
        void Initialize(KernelProxy kernelProxy);


        [DispId(8)]
        void OpenElevation(int elevationId);

        [DispId(9)]
        void RefreshData();

        [DispId(10)]
        void RefreshCuts();

        [DispId(11)]
        void LoseFocus();
    }
}
