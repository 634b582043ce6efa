/*
 * Exposes to COM, under a fixed GUID, a single operation that exports every elevation drawing of a
 * Job with the given DrawingSettings.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Drawing
{
    [Guid("04f3dd43-8556-4525-883d-64e85b579d45")]
    [ComVisible(true)]
    public interface IElevationDrawingExportService
    {
        void ExportAllElevationDrawings(Job job, DrawingSettings drawingSettings);
    }
}
