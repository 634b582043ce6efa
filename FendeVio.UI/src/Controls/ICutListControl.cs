/*
 * Defines the COM interface of a cut-list control. It carries the usual visibility, colour and
 * image properties, plus the bound cut-list items, their service and the selected item. It also
 * offers deletion and reset of the selection, layout load and save, and an Initialize that takes
 * an injection proxy. With no InterfaceType attribute, it is exposed as a dual interface, the
 * interop default.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.UI.Controls
{
    [Guid("AAF9287B-7958-405F-B1DC-7093DB041416")]
    public interface ICutListControl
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

        [DispId(8)]
        CutListItems CutListItems { get; set; }

        [DispId(9)]
        CutListItemService CutListItemService { get; set; }

        [DispId(10)]
        CutListItem SelectedItem { get; set; }

        [DispId(11)]
        void DeleteSelectedItems();

        [DispId(12)]
        void ResetSelectedItems();

        [DispId(13)]
        void LoadLayout();

        [DispId(14)]
        void SaveLayout();

        [DispId(16)]
        void Initialize(CutListViewInjectionProxy fileService);

        [DispId(17)]
        CutListItems GetItemsInGridOrder();
    }
}
