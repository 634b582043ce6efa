/*
 * Imports a job from a file path or from a JSON string, given the application version, and returns
 * an int.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("df9c09df-077f-45bc-a508-b03dfcabae65")]
    [ComVisible(true)]
    public interface IJobImportService
    {
        int ImportJob(string filePath, Version appVersion);
        int ImportJobFromJson(string serializedJob, Version appVersion);
    }
}
