/*
 * Two Door copy operations, job system to master and a copy of a master system, each returning a
 * Door.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [Guid("51621EB7-557C-4C37-B651-F4B4044442E9"), ComVisible(true)]
    public interface IDoorCopyService
    {
        Door CopyJobSystemToMaster(Door door);

        Door CopyMasterSystem(Door src);
    }
}
