/*
 * Exposes the stock list control as a dual COM interface: the shared appearance members at DispIds
 * 1 to 6, then the item collection, its item service, the selected item, deletion of selected
 * items, layout load and save, and Initialize with an injection proxy and a Job.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
namespace FendeVio.UI.Controls
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("C75E8134-4813-4EEE-A02B-052B5E676FAF")]
    public interface IStockListControl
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

        /// <summary>
        /// DispIds jump from 6 to 8 here; late-bound callers depend on these exact numbers, so
        /// renumbering any member would break them.
        /// </summary>
        [DispId(8)]
        StockListItems StockListItems { get; set; }

        [DispId(9)]
        StockListItemService StockListItemService { get; set; }

        [DispId(10)]
        StockListItem SelectedItem { get; set; }

        [DispId(11)]
        void DeleteSelectedItems();

        [DispId(12)]
        void LoadLayout();

        [DispId(13)]
        void SaveLayout();

        [DispId(14)]
        void Initialize(CutListViewInjectionProxy diProxy, Job job);
    }
}
