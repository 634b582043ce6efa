/*
 * Component parts grouped by a door system id, over a settable ADODB connection: insert one, fetch
 * one by id, fetch all for a system as a ComponentPartList, or delete all for a system.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true), Guid("7f2a18a0-23d6-4005-8677-733e727ce5b9")]
    public interface IDoorComponentPartService
    {
        Connection Connection { get; set; }
        void Insert(ComponentPart componentPart);

        ComponentPart FindOne(int id);

        ComponentPartList FindBySystemId(int systemId);

        void DeleteBySystemId(int systemId);
    }
}
