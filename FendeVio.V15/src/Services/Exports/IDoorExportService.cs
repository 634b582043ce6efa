/*
 * COM contract that exports a door by id to a suggested file name and imports a door from a file
 * or a DoorExport object.
 */
using System;

namespace FendeVio.Services.Exports
{
    using System.Runtime.InteropServices;

    [Guid("5F3632F5-B993-429E-8DCB-45DFEDEB83D1")]
    [ComVisible(true)]
    public interface IDoorExportService
    {
        string ExportToFile(int frameId, string suggestedFilename);

        int ImportFromFile();

        int ImportDoorIntoDb(DoorExport importObj);

    }
}
