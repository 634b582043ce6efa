/*
 * Door-frame component parts grouped by a system id, over a settable ADODB connection: insert one,
 * fetch one by id, fetch all for a system as a ComponentPartList, or delete all for a system.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true), Guid("fc145191-e43f-498a-a1a1-8321aae03f0a")]
    public interface IDoorFrameComponentPartService
    {
        Connection Connection { get; set; }
        void Insert(ComponentPart componentPart);

        ComponentPart FindOne(int id);

        ComponentPartList FindBySystemId(int elevationId);

        void DeleteBySystemId(int systemId);
    }
}
