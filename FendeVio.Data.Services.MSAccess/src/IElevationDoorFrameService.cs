/*
 * Exposes to COM a copy of a DoorFrame into one panel of an elevation, given the job's
 * PartDictionary.
 */
using FendeVio.Entities;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("C4635B73-915C-4839-878A-A37EAB90C024")]
    public interface IElevationDoorFrameService
    {
        void CopyDoorFrameToElevation(ElevationModel elevation, DoorFrame systemToCopy, PartDictionary jobParts, int panel);
    }
}
