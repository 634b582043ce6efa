/*
 * COM contract that exports a framing system by id to a file and imports one from a file or a
 * FramingSystemExport object.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services.Exports
{
    [Guid("9bca0316-b4a7-420d-a37c-9aa07d216226")]
    [ComVisible(true)]
    public interface IFramingSystemExportService
    {
        string ExportToFile(int frameId, string suggestedFilename);

        int ImportFromFile();

        int ImportFramingSystemIntoDb(FramingSystemExport importObj);

    }
}
