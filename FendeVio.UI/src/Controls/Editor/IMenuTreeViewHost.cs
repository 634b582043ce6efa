/*
 * Exposes the menu tree host as a dual COM interface whose first six DispIds match the shared
 * appearance members. Besides Initialize, which takes a KernelProxy, it enables or disables whole
 * groups of menu items named by a string.
 */
using FendeVio.UI.Forms;
using System;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls.Editor
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("CC11A736-6EA5-4584-B609-0AF7091781EC")]
    public interface IMenuTreeViewHost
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
        void DisableMenuItems(string itemGroup);

        [DispId(9)]
        void EnableMenuItems(string itemGroup);
    }
}
