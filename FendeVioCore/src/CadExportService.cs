/*
 * Saves a VectorDraw document into a per-job folder under the vendor path and then opens the saved
 * file. The file type is lowercased and checked against dwg, dxf and pdf before any path is built,
 * and the file is opened only after a successful save.
 */
using System;
using System.Diagnostics;
using System.IO;
using VectorDraw.Professional.vdObjects;
using FendeVio.Entities;

namespace FendeVioCore
{
    public class CadExportService
    {
        public void ExportAndOpen(vdDocument document, Elevation elevation, string vendorPath, string fileType, string programPath = null)
        {
            fileType = fileType.ToLowerInvariant();
            if (fileType != "dwg" && fileType != "dxf" && fileType != "pdf")
            {
                throw new Exception($"Invalid file type {fileType} passed to export function");
            }

            // For vendorPath "V", job "J1", elevation "E1" and type "DXF", this gives
            // V\Jobs\J1\E1.dxf.
            var fullFilePath = Path.Combine(vendorPath, "Jobs", elevation.Job.Name, $"{elevation.Name}.{fileType}");

            Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));
            var saveResult = document.SaveAs(fullFilePath, null, "DXF2007");
            if (saveResult)
            {
                Process.Start("\"" + fullFilePath + "\"");
            }
            else
            {
                throw new Exception("Unexpected issue saving document");
            }
        }
    }
}
