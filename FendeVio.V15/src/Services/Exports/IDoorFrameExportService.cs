/*
 * COM contract that exports a door frame by id to a file, returning a string, and imports one from
 * a file or a DoorFrameExport object.
 */
using System;

namespace FendeVio.Services.Exports
{
    using System.Runtime.InteropServices;

    [Guid("D4E7F22F-D6C2-47A6-92AD-39D1308B98B0")]
    [ComVisible(true)]
    public interface IDoorFrameExportService
    {
        string ExportToFile(int frameId, string suggestedFilename);

        int ImportFromFile();

        int ImportDoorFrameIntoDb(DoorFrameExport importObj);

    }
}
