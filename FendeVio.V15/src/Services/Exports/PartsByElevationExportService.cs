/*
 * Defines a job export method whose body is empty, so calling it has no effect.
 */
using System.IO.Compression;
using FendeVio.Entities;

namespace FendeVio.Services.Exports
{
    public class PartsByElevationExportService
    {
        public PartsByElevationExportService()
        {
        }

        public void Export(Job job)
        {
        }
    }
}
