/*
 * Exposes to COM a copy of a Door into a numbered panel of an elevation, with the job's parts
 * passed in as a PartDictionary.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("8D220555-E2A6-424F-8F6D-5E8D8C5921C3")]
    public interface IElevationDoorService
    {
        void CopyDoorToElevation(ElevationModel elevation, Door systemToCopy, PartDictionary jobParts, int panel);
    }
}
