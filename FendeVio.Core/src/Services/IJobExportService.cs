using System;
using FendeVio.Models;

namespace FendeVio.Core.Services
{
    public interface IJobExportService
    {
        void ExportJob(Job job, Version applicationVersion);
        void ExportJobToDirectory(Job job, Version applicationVersion, string directory);
        string ExportJobToJson(Job job, Version applicationVersion);
    }
}
