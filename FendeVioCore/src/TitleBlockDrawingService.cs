/*
 * Builds a title-block drawing. It imports a 22x36 cover-page template from the application folder
 * as a block, inserts it, sets the standard dimension style, writes the cover-page fields as text,
 * and saves the result into the job folder. CreateBorderPage drives the whole sequence and returns
 * the saved path, or null after showing a message box when saving fails. Write22x36BorderData
 * places the text, and EscapeText turns line breaks into \P, the paragraph code used in DWG/DXF
 * text.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using FendeVio.Services.Drawing;

namespace FendeVioCore
{
    public class TitleBlockDrawingService
    {
        public TitleBlockDrawingService()
        {
        }

        /// <summary>
        /// CRLF must be replaced before LF; in the reverse order each CRLF would become a stray CR
        /// followed by \P.
        /// </summary>
        private string EscapeText(string str)
        {
            str = str.Replace("\r\n", @"\P");
            str = str.Replace("\n", @"\P");
            return str;
        }

        public string CreateBorderPage(string appPath, CoverPageInfo coverPageData, string jobPath, bool saveAsDwg)
        {
            using (var docComponent = new vdDocumentComponent())
            {
                vdDocument doc = docComponent.Document;

                const string titleBlock = @"CoverPage22x36.dwg";
                var titleBlockPath = $@"{appPath}\{titleBlock}";

                // The template opens in a separate temporary control's document and is copied in
                // as a block named CoverPage. If it fails to open, no block is inserted, but the
                // page still gets its text and is saved.
                using (var vAct = new VectorDrawBaseControl())
                {
                    vAct.EnsureDocument();
                    var newDoc = vAct.ActiveDocument;
                    if (newDoc.Open(titleBlockPath))
                    {
                        vdBlock blk = doc.Blocks.AddFromDocument("CoverPage", newDoc, true);
                        doc.Model.Entities.Add(new vdInsert(doc, blk, new gPoint(), 0, 1, 1, 1));
                    }
                }

                // Text height 0.125 and architectural units apply to dimensions drawn in this
                // document's STANDARD style.
                doc.DimStyles.FindName("STANDARD").TextHeight = 0.125;
                doc.DimStyles.FindName("STANDARD").DimLunit = VectorDraw.Geometry.LUnits.LUnitType.Architectural;

                Write22x36BorderData(doc, coverPageData);

                // The file is always named Title Block, with .dwg or .dxf chosen by saveAsDwg.
                string saveAsFileName = Path.Combine(jobPath, "Title Block" + (saveAsDwg ? ".dwg" : ".dxf"));
                // Creating the job folder first keeps the save from failing when the folder does
                // not exist yet; CreateDirectory does nothing if it already does.
                Directory.CreateDirectory(Path.GetDirectoryName(saveAsFileName)); // FENDEVIO-2594 ensures directory exists at specified path before saving
                var saveHelper = new SaveDocumentHelper();
                var saved = saveHelper.SaveDocument(doc, saveAsFileName);
                if (saved == false)
                {
                    MessageBox.Show(
                        $"There was a problem while attempting to save the title block file at '{saveAsFileName}'");
                    return null;
                }

                return saveAsFileName;
            }
        }

        private void Write22x36BorderData(vdDocument doc, CoverPageInfo coverPageInfo)
        {
            vdEntities ents = doc.Model.Entities;

            double offsetX = 8;
            double offsetY = 5;

            // A quarter-turn (π/2) rotation combined with the 8 and 5 offsets maps each field's
            // layout position onto the sheet. Each text is also given a π/2 rotation so it reads
            // along the rotated layout.
            var transform = new Matrix();
            transform.TranslateMatrix(offsetX, offsetY, 0);
            transform.RotateZMatrix(Math.PI / 2);
            transform.TranslateMatrix(-offsetX, -offsetY, 0);

            vdText text;

            // Each field is written only when it has non-whitespace text, at height 0.24; a blank
            // field leaves its spot empty.
            if (!string.IsNullOrWhiteSpace(coverPageInfo.Architect))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.Architect),
                    transform.Transform(new gPoint(-0.8, -29.6)), 0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.GeneralContractor))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.GeneralContractor),
                    transform.Transform(new gPoint(-0.8, -30.7)), 0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.DrawnBy))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.DrawnBy), transform.Transform(new gPoint(4.9, -29.6)),
                    0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.GlazingContractor))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.GlazingContractor),
                    transform.Transform(new gPoint(-10.8, -29.7)), 0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.Project))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.Project),
                    transform.Transform(new gPoint(-6.0, -29.7)), 0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.RevisionDate))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.RevisionDate),
                    transform.Transform(new gPoint(6.2, -30.3)), 0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectNumber))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.ProjectNumber),
                    transform.Transform(new gPoint(6.7, -30.9)), 0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.NumberOfSheets))
            {
                // The sheet count goes at a fixed sheet position, with neither the transform nor a
                // text rotation applied.
                text = new vdText(doc, EscapeText(coverPageInfo.NumberOfSheets), new gPoint(17, -10.5), 0.24);
                ents.Add(text);
            }

            if (!string.IsNullOrWhiteSpace(coverPageInfo.TheDate))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.TheDate), transform.Transform(new gPoint(6.2, -30.0)),
                    0.24);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }

            // The glazing contractor appears a second time, larger at 0.28, at its own position in
            // addition to the one above.
            if (!string.IsNullOrWhiteSpace(coverPageInfo.GlazingContractor))
            {
                text = new vdText(doc, EscapeText(coverPageInfo.GlazingContractor), transform.Transform(new gPoint(-8.9, 2.34)), 0.28);
                text.Rotation = Math.PI / 2;
                ents.Add(text);
            }
        }
    }
}
