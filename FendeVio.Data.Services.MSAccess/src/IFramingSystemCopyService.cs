/*
 * Exposes to COM two copies of a FramingSystem, one from a job system toward the master set and
 * one of a master system, each returning a FramingSystem.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("727F7D55-17ED-47E9-808B-6E068571B3C0")]
    public interface IFramingSystemCopyService
    {
        FramingSystem CopyJobSystemToMaster(FramingSystem framingSystem);
        FramingSystem CopyMasterSystem(FramingSystem src);
    }
}
