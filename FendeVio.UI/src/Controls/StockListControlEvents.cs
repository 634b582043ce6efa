/*
 * Declares the IDispatch-only callbacks of the stock list control: item updates, selection and
 * property changes, and clicks for printing, export, adding a stock part and closing.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls
{
    [Guid("09DFE5BF-2B0A-4F80-9B4C-450382BFC250")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface StockListControlEvents
    {
        /// <summary>
        /// The action arrives as a short; the StockListUpdateAction enum numbers its members 0, 1
        /// and 2.
        /// </summary>
        [DispId(3)]
        void ItemUpdated(int id, short StockListUpdateAction);

        [DispId(4)]
        void SelectedItemChanged();

        [DispId(6)]
        void PrintCutListClicked();

        [DispId(7)]
        void AddStockPartClicked();

        [DispId(8)]
        void CloseClicked();

        [DispId(9)]
        void ExportClicked();

        [DispId(10)]
        void PrintStockListClicked();

        [DispId(11)]
        void StockListUpdated();

        [DispId(12)]
        void PropertyChanged(string propertyName);

        [DispId(13)]
        void PrintLinealReportClicked();
    }
}
