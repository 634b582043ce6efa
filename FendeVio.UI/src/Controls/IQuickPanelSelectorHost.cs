/*
 * Defines the COM dual interface of a quick panel selector host: the common display properties, an
 * Initialize that takes the kernel proxy, and SetItems and GetItems to exchange its
 * QuickPanelSelectorItems.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FendeVio.UI.Forms;

namespace FendeVio.UI.Controls
{
    [Guid("4891D685-566A-40C9-9C5B-2023689B4275")]
    public interface IQuickPanelSelectorHost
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
        void Initialize(KernelProxy kernelProxy);

        [DispId(8)]
        void SetItems(QuickPanelSelectorItems items);

        [DispId(9)]
        QuickPanelSelectorItems GetItems();
    }
}
