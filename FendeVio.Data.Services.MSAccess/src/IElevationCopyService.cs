/*
 * Exposes to COM a copy of an ElevationModel under a new code, description and sort index,
 * returning an int.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    [ComVisible(true)]
    [Guid("DE957ECD-FBBC-4F88-8EFE-2D2A853425C8")]
    public interface IElevationCopyService
    {
        int CopyElevation(ElevationModel sourceElevation, string code, string description, int sortIndexOfCopy);
    }
}
