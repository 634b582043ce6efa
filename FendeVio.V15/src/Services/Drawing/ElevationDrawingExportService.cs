/*
 * Writes each elevation of a job to its own drawing file in a folder the user picks.
 * ExportAllElevationDrawings checks the job, proposes a folder, asks for one and opens it in the
 * shell. It then calls ExportElevation once per elevation. ExportElevation builds a fresh document
 * through ElevationDrawingService and attaches three save handlers for the length of the save.
 * HandleSaveUnknownFileName writes .dwg or .dxf output depending on the extension.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using VectorDraw.Professional.Components;
using FendeVio.Entities;
using FendeVio.Services.IO;

namespace FendeVio.Services.Drawing
{
    [ComVisible(true)]
    [Guid("68b497f4-9ebd-4279-848b-de579b0ee5c8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationDrawingExportService))]
    public class ElevationDrawingExportService : IElevationDrawingExportService
    {
        /// <summary>
        /// Layers and dimension styles are set up before DrawElevation so the drawn entities can
        /// use them. The handlers are removed after the save, and the document component is
        /// disposed on leaving the using block.
        /// </summary>
        private void ExportElevation(Elevation elevation, DrawingSettings drawingSettings, string directory)
        {
            using (var componennt = new vdDocumentComponent())
            {
                VectorDraw.Professional.vdObjects.vdDocument doc = componennt.Document;
                var elevationDrawingService = new ElevationDrawingService();

                elevationDrawingService.CreateLayers(doc);
                elevationDrawingService.SetDimensionStyles(doc, drawingSettings);
                elevationDrawingService.DrawElevation(elevation, doc, drawingSettings);
                doc.OnGetSaveFileFilterFormat += GetSaveFileFilterFormat;
                doc.GenericError += HandleGenericError;
                doc.OnSaveUnknownFileName += HandleSaveUnknownFileName;
                // The elevation name is cleaned before use as a file name. Elevations whose names
                // clean to the same text produce the same path.
                string filePath = Path.Combine(directory, MakeValidFileName(elevation.Name) + ".dwg");
                // The path ends in .dwg while the format argument is DXF2007.
                // HandleSaveUnknownFileName is attached beforehand so it can handle that
                // extension.
                doc.SaveAs(filePath, null, "DXF2007");

                doc.OnGetSaveFileFilterFormat -= GetSaveFileFilterFormat;
                doc.GenericError -= HandleGenericError;
                doc.OnSaveUnknownFileName -= HandleSaveUnknownFileName;
            }
        }

        /// <summary>
        /// The body is empty, so errors reported through this event are dropped.
        /// </summary>
        private void HandleGenericError(object sender, string Membername, string errormessage) { }

        private void GetSaveFileFilterFormat(ref string saveFilter)
        {
            saveFilter = "(DXF) *.dxf|*.dxf|(DWG) *.dwg|*.dwg||?DXF?DWG";
        }

        /// <summary>
        /// Picks a writer from the extension, ignoring case: .dwg goes to the conversion utility
        /// and .dxf to a DXF saver. Any other extension leaves success false.
        /// </summary>
        private void HandleSaveUnknownFileName(object sender, string fileName, out bool success)
        {
            success = false;
            VectorDraw.Professional.vdObjects.vdDocument doc = sender as VectorDraw.Professional.vdObjects.vdDocument;
            if (fileName.EndsWith(".dwg", StringComparison.InvariantCultureIgnoreCase))
                success = vdxFcnv.ConversionUtilities.SaveDwg(doc, fileName);
            else if (fileName.EndsWith(".dxf", StringComparison.InvariantCultureIgnoreCase))
            {
                var vecdxf = new vdDXF.vdDXFSAVE();
                success = vecdxf.SaveDXF(doc, fileName);
            }
        }

        public void ExportAllElevationDrawings(Job job, DrawingSettings drawingSettings)
        {
            // Only null is rejected here. An empty VendorPath reaches Path.GetDirectoryName
            // instead.
            if (job.VendorPath == null)
            {
                throw new InvalidOperationException("VendorPath must be set to export an elevations.");
            }

            // For a job named "A", the proposed folder is the VendorPath directory plus Jobs\A. It
            // is created first so the dialog can open there.
            var saveLocation = Path.Combine(Path.GetDirectoryName(job.VendorPath), "Jobs", job.Name);
            Directory.CreateDirectory(saveLocation);

            var dialogService = new OpenFileDialogService();
            var selectedDirectory = dialogService.ShowOpenDirectoryDialog(
                "Select a Save Location",
                saveLocation + (saveLocation.EndsWith(@"\") ? string.Empty : @"\")
            );
            // A cancelled dialog returns null, and nothing is exported.
            if (selectedDirectory == null)
                return;

            Directory.CreateDirectory(selectedDirectory);

            // The chosen folder is opened in the shell before any file is written. The quotes keep
            // paths with spaces in one argument.
            System.Diagnostics.Process.Start("\"" + selectedDirectory + "\"");

            foreach (var elevation in job.Elevations)
            {
                ExportElevation(elevation, drawingSettings, selectedDirectory);
            }
        }

        /// <summary>
        /// Each run of invalid characters becomes a single "_". So does a trailing run of invalid
        /// characters followed by dots. For example, "A//B" gives "A_B" and "Door.." gives "Door_".
        /// </summary>
        private static string MakeValidFileName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);

            return Regex.Replace(name, invalidRegStr, "_");
        }
    }
}
