/*
 * Lists three kinds of stock list item change, implicitly numbered 0, 1 and 2.
 */
namespace FendeVio.UI.Controls
{
    public enum StockListUpdateAction
    {
        AddedItem,
        UpdatedItem,
        RemovedItem
    }
}
