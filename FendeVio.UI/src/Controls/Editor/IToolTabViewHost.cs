/*
 * Exposes a tool tab host as a dual COM interface with the shared appearance members at DispIds 1
 * to 6. Initialize receives a KernelProxy together with a string tool tab key, and Activate and
 * Deactivate sit at DispIds 8 and 9.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FendeVio.UI.Forms;
namespace FendeVio.UI.Controls.Editor
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("6C64DB4A-7CD4-4193-8E84-AE4652AB3DAE")]
    public interface IToolTabViewHost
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
        void Initialize(KernelProxy kernelProxy, string toolTabKey);

        [DispId(8)]
        void Activate();

        [DispId(9)]
        void Deactivate();        
    }
}
