/*
 * Saves a VectorDraw document to a path and returns the result of SaveAs. SaveDocument attaches
 * its handlers before the save and detaches them afterwards. This way they act only during this
 * call. Among them, HandleSaveUnknownFileName writes .dwg or .dxf output, and the filter handler
 * offers those two types.
 */
using System;
using System.IO;
using VectorDraw.Professional.vdObjects;

namespace FendeVio.Services.Drawing
{
    public class SaveDocumentHelper
    {
        /// <summary>
        /// The extension is given without its dot. For example, ("C:\out", "A", "dxf") saves to
        /// C:\out\A.dxf.
        /// </summary>
        public bool SaveDocument(vdDocument doc, string directory, string fileBasename, string extension)
        {
            return SaveDocument(doc, Path.Combine(directory, fileBasename + "." + extension));
        }
        public bool SaveDocument(vdDocument doc, string filePath)
        {
            // The view is fitted to all entities and the version fixed to DXF2007 before the file
            // is written.
            doc.ZoomExtents();
            doc.Version = "DXF2007";
            doc.OnSaveUnknownFileName += HandleSaveUnknownFileName;
            doc.OnGetSaveFileFilterFormat += HandleGetSaveFileFilterFormat;
            doc.GenericError += HandleGenericError;
            doc.OnIsValidOpenFormat += HandleIsValidOpenFormat;
            doc.OnPrompt += HandlePrompt;

            var docPath = filePath;
            var success=doc.SaveAs(docPath);

            doc.OnSaveUnknownFileName -= HandleSaveUnknownFileName;
            doc.OnGetSaveFileFilterFormat -= HandleGetSaveFileFilterFormat;
            doc.GenericError -= HandleGenericError;
            doc.OnIsValidOpenFormat -= HandleIsValidOpenFormat;
            doc.OnPrompt -= HandlePrompt;

            return success;
        }
        /// <summary>
        /// Chooses the writer by extension, ignoring case. Files ending in neither .dwg nor .dxf
        /// leave success false.
        /// </summary>
        private void HandleSaveUnknownFileName(object sender, string fileName, out bool success)
        {
            success = false;
            vdDocument doc = sender as vdDocument;
            if (fileName.EndsWith(".dwg", StringComparison.InvariantCultureIgnoreCase))
                success = vdxFcnv.ConversionUtilities.SaveDwg(doc, fileName);
            else if (fileName.EndsWith(".dxf", StringComparison.InvariantCultureIgnoreCase))
            {
                var vecdxf = new vdDXF.vdDXFSAVE();
                success = vecdxf.SaveDXF(doc, fileName);
            }
        }

        private void HandlePrompt(object sender, ref string promptstr)
        {
            if (promptstr == null)
                return;
        }
        /// <summary>
        /// This handler can only set success to true. A false value passed in for other extensions
        /// stays false.
        /// </summary>
        private void HandleIsValidOpenFormat(object sender, string extension, ref bool success)
        {
            if (extension.EndsWith(".dwg", StringComparison.InvariantCultureIgnoreCase) ||
            extension.EndsWith(".dxf", StringComparison.InvariantCultureIgnoreCase))
                success = true;
        }

        /// <summary>
        /// The body is empty, so generic errors raised during the save are ignored.
        /// </summary>
        private void HandleGenericError(object sender, string Membername, string errormessage)
        {
        }
        private void HandleGetSaveFileFilterFormat(ref string saveFilter)
        {
            saveFilter = "(DXF) *.dxf|*.dxf|(DWG) *.dwg|*.dwg||?DXF?DWG";
        }
    }

}
