/*
 * Two DoorFrame copy operations, job system to master and a copy of a master system, each
 * returning a DoorFrame.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [Guid("D2A8C4C2-FBB7-411D-8680-EFEDF92103FE"), ComVisible(true)]
    public interface IDoorFrameCopyService
    {
        DoorFrame CopyJobSystemToMaster(DoorFrame doorFrame);

        DoorFrame CopyMasterSystem(DoorFrame src);
    }
}
