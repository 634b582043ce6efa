/*
 * Exposes to COM storage of StockListItem records over a settable ADO connection, readable per job
 * as StockListItems or in full as a raw ADO Recordset, with single, per-job and full deletes.
 */
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using ADODB;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("22a7bc98-77fa-4f71-9e42-2691c72e49b6")]
    public interface IStockListItemService
    {
        Connection Connection { get; set; }
        void DeleteByJobId(int jobId);
        Recordset FindAllAsRecordset();
        StockListItems FindByJobId(int jobId);
        int DeleteAll();
        void DeleteOne(int id);
        void Insert(StockListItem item);
        void Update(StockListItem item);
    }
}
