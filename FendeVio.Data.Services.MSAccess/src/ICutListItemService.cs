/*
 * Cut-list items stored over a settable ADODB connection: insert, update, fetch one by id, delete
 * one, and fetch all items for a job or an elevation as a CutListItems collection. Exposed to COM.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("ba2b7a92-6caa-4e71-a27f-3a57dd7c9f47")]
    public interface ICutListItemService
    {
        Connection Connection { get; set; }
        void Insert(CutListItem cutListItem);

        CutListItem FindOne(int elevOptId);

        CutListItems FindByJobId(int jobId);

        CutListItems FindByElevationId(int elevationId);

        void Update(CutListItem cutListItem);

        void DeleteOne(int elevOptId);
    }
}
