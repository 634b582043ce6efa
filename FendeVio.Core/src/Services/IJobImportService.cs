using FendeVio.Models;

namespace FendeVio.Core.Services
{
    public interface IJobImportService
    {
        Job ImportJobFromJson(string serializedJob);
        Job ImportJob(string filePath);
        Job ImportJobFromJobFilesFolder(string fileName);
    }
}
