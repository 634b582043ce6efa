/*
 * Builds a cover-page drawing in a new VectorDraw document, saves it into the job folder and
 * returns the saved path. CreateCoverPage picks one of two sheet layouts. For either layout it
 * opens a template drawing from the application folder, imports it as a block named "CoverPage"
 * inserted at the origin, and then adds multiline text for each non-blank CoverPageInfo field at
 * fixed coordinates. The 22x36 layout places its title-block fields through Write22x36BorderData,
 * while the 11x17 layout places them inline. All user text passes through EscapeText first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdDatabaseObjects;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using FendeVio.Models.Drawing;
using FendeVio.Services.Drawing;

namespace FendeVioCore
{
    /// <summary>
    /// Has no instance fields, only layout constants, so one instance can build any number of cover
    /// pages; each call works on its own document component.
    /// </summary>
    public class CoverPageDrawingService
    {
        // Constants
        private const double LeftColumnX = -14;
        /// <summary>
        /// The three 22x36 schedule columns are each ColumnWidth (9.333) wide and start 9.833
        /// apart, leaving a 0.5 gap. The left column spans -14 to -4.667, the middle runs from
        /// -4.167 to 5.166, and the right starts at 5.666.
        /// </summary>
        private const double MiddleColumnX = -4.167;
        private const double RightColumnX = 5.666;
        private const double CenterX = 0.5;
        private const double ColumnWidth = 9.333;

        public CoverPageDrawingService()
        {
        }

        /// <summary>
        /// Turns Windows (\r\n) and Unix (\n) line breaks into the MText paragraph code \P. The
        /// \r\n pair must be replaced first: "A\r\nB\nC" becomes "A\PB\PC", whereas replacing \n
        /// first would leave a stray \r before a \P. A null str throws, but every caller checks
        /// IsNullOrWhiteSpace beforehand.
        /// </summary>
        private string EscapeText(string str)
        {
            return str.Replace("\r\n", @"\P").Replace("\n", @"\P");
        }

        /// <summary>
        /// Returns the full path of the saved cover page, or null after a message box if saving
        /// fails. coverIs11x17 selects the template and coordinate set, and saveAsDwg chooses the
        /// .dwg or .dxf extension of "Cover Page" in jobPath. Exceptions reach the caller after the
        /// document component is disposed.
        /// </summary>
        public string CreateCoverPage(string appPath, bool coverIs11x17, CoverPageInfo coverPageInfo, string jobPath, bool saveAsDwg)
        {
            // The component owns the working document, and the finally block disposes it on every
            // exit, including the null return and thrown exceptions.
            var drawingComponent = new vdDocumentComponent();
            try
            {
                vdDocument doc = drawingComponent.Document;

                // Starts from an empty model space so that only the template insert and the text
                // added below end up in the saved file.
                doc.Model.Entities.RemoveAll();
                doc.Redraw(false);

                // Sets 0.125 text height and architectural linear units on the STANDARD dimension
                // style, which the new document must contain for the next line to work.
                vdDimstyle dimStyle = doc.DimStyles.FindName("STANDARD");
                dimStyle.TextHeight = 0.125;
                dimStyle.DimLunit = VectorDraw.Geometry.LUnits.LUnitType.ARCHITECTURAL;
                dimStyle.Update();

                if (!coverIs11x17)
                {
                    // The 22x36 template is opened from appPath in a separate temporary control
                    // document, and the using block disposes that control once its contents have
                    // been copied.
                    string key = appPath + "\\CoverPage22x36.dwg";
                    using (VectorDrawBaseControl baseControl = new VectorDrawBaseControl())
                    {
                        baseControl.EnsureDocument();
                        vdDocument vdoc = baseControl.ActiveDocument;
                        // The handler is attached only around Open, so template load problems show
                        // up as message boxes, and it is detached afterwards.
                        vdoc.GenericError += HandleDocumentError;

                        // If the template cannot be opened, the page is still built without the
                        // border block and the text goes to the same coordinates.
                        if (vdoc.Open(key))
                        {
                            // Copies the template into this document as block "CoverPage" and
                            // inserts it once at the origin with unit scale, so the fixed text
                            // coordinates below line up with the template geometry.
                            vdBlock newBlock = doc.Blocks.AddFromDocument("CoverPage", vdoc, true);
                            doc.Model.Entities.Add(new vdInsert(doc, newBlock, new gPoint(), 0, 1, 1, 1));
                        }
                        vdoc.GenericError -= HandleDocumentError;
                    }

                    // Justification is set before the title text is created and switched back to
                    // left before the schedules, so the order of these assignments decides which
                    // entities are centred on CenterX.
                    doc.ActiveTextHorJustify = VdConstHorJust.vdTextHorMid;

                    // Title lines step down from y 9.5 to 8.3 to 7, and the glass shop header sits
                    // at 5. A null, empty or whitespace field is skipped and leaves a gap; later
                    // lines do not move up.
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectNameHeader1))
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.ProjectNameHeader1), new gPoint(CenterX, 9.5, 0), 0.6));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectNameHeader2))
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.ProjectNameHeader2), new gPoint(CenterX, 8.3, 0), 0.5));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectAddressHeader))
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.ProjectAddressHeader), new gPoint(CenterX, 7, 0), 0.5));

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GlassShopHeader))
                    {
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.GlassShopHeader), new gPoint(CenterX, 5, 0), 0.6));
                    }          

                    doc.ActiveTextHorJustify = VdConstHorJust.vdTextHorLeft;
                    // Schedule headers sit at y 3.2 with height 0.3 and their bodies at y 2.7 with
                    // height 0.24, one per column. BoxWidth = ColumnWidth makes long body text
                    // wrap inside its column instead of running into the next one.
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.FrameScheduleHeader))
                    {
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.FrameScheduleHeader), new gPoint(LeftColumnX, 3.2, 0), 0.3));
                    }

                    // points is reset for each column before its body cell, so every body starts
                    // at y 2.7 under its own header.
                    var points = new gPoint(LeftColumnX, 2.7, 0);
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.FrameSchedule))
                    {
                        var frameScheduleCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.FrameSchedule)}", points, 0.24) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(frameScheduleCell);
                    }

                    // Door Schedule
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.DoorScheduleHeader))
                    {
                        var DoorScheduleHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.DoorScheduleHeader)}", new gPoint(MiddleColumnX, 3.2, 0), 0.3) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(DoorScheduleHeaderCell);
                    }

                    points = new gPoint(MiddleColumnX, 2.7, 0);
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.DoorSchedule))
                    {
                        var doorScheduleCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.DoorSchedule)}", points, 0.24) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(doorScheduleCell);
                    }

                    // Glass Schedule
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GlassScheduleHeader))
                    {
                        var glassScheduleCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.GlassScheduleHeader)}", new gPoint(RightColumnX, 3.2, 0), 0.3) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(glassScheduleCell);
                    }

                    points = new gPoint(RightColumnX, 2.7, 0);
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GlassSchedule))
                    {
                        var glassScheduleCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.GlassSchedule)}", points, 0.24) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(glassScheduleCell);
                    }

                    //General Notes
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ContractorNotesHeader))
                    {
                        var GeneralNotesHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.ContractorNotesHeader)}", new gPoint(LeftColumnX, -5, 0), 0.3) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(GeneralNotesHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ContractorNotes))
                    {
                        var generalNotesCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.ContractorNotes)}", new gPoint(LeftColumnX, -5.5, 0), 0.17) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(generalNotesCell);
                    }

                    // Legend
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.LegendsHeader))
                    {
                        var legendHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.LegendsHeader)}", new gPoint(MiddleColumnX, -5, 0), 0.3) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(legendHeaderCell);
                    }
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.Legends))
                    {
                        var legendCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.Legends)}", new gPoint(MiddleColumnX, -5.5, 0), 0.17) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(legendCell);
                    }

                    // Index
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.IndexHeader))
                    {
                        var indexHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.IndexHeader)}", new gPoint(1.1, -5, 0), 0.3) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(indexHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.Index))
                    {
                        var indexCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.Index)}", new gPoint(1.1, -5.5, 0), 0.17) { BoxWidth = ColumnWidth };
                        doc.Model.Entities.Add(indexCell);
                    }

                    // Misc Notes
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.MiscNotesHeader))
                    {
                        var miscNotesCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.MiscNotesHeader)}", new gPoint(6.666, -5, 0), 0.3) { BoxWidth = 7.333 };
                        doc.Model.Entities.Add(miscNotesCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.MiscNotes))
                    {
                        var miscNotesTextCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.MiscNotes)}", new gPoint(6.666, -5.5, 0), 0.17) { BoxWidth = 7.333 };
                        doc.Model.Entities.Add(miscNotesTextCell);
                    }

                    // Border Block TabularData
                    Write22x36BorderData(doc, coverPageInfo);
                }
                else
                {
                    // The 11x17 layout loads CoverPage11x17.dwg from appPath and imports it under
                    // the same "CoverPage" block name. All coordinates below are positive values
                    // in that template's space, not centred on the origin.
                    string key2 = appPath + "\\CoverPage11x17.dwg";
                    VectorDrawBaseControl baseControl = new VectorDrawBaseControl();
                    baseControl.EnsureDocument();
                    vdDocument vdoc = baseControl.ActiveDocument;
                    vdoc.GenericError += HandleDocumentError;

                    if (vdoc.Open(key2))
                    {
                        vdBlock newBlock = doc.Blocks.AddFromDocument("CoverPage", vdoc, true);
                        doc.Model.Entities.Add(new vdInsert(doc, newBlock, new gPoint(), 0, 1, 1, 1));
                    }
                    vdoc.GenericError -= HandleDocumentError;

                    doc.ActiveTextHorJustify = VdConstHorJust.vdTextHorMid;

                    // The three title lines share x 20.2 and step down from y 21.5 through 20.5 to
                    // 19.8 at height 0.26. The glass shop header is placed separately at the end
                    // of this branch.
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectNameHeader1))
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.ProjectNameHeader1), new gPoint(20.2, 21.5), 0.26));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectNameHeader2))
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.ProjectNameHeader2), new gPoint(20.2, 20.5), 0.26));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectAddressHeader))
                        doc.Model.Entities.Add(new vdMText(doc, EscapeText(coverPageInfo.ProjectAddressHeader), new gPoint(20.2, 19.8), 0.26));

                    doc.ActiveTextHorJustify = VdConstHorJust.vdTextHorLeft;

                    //11x17
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.FrameScheduleHeader))
                    {
                        var frameSchedHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.FrameScheduleHeader)}", new gPoint(12.7, 17.9, 0), 0.17) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(frameSchedHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.FrameSchedule))
                    {
                        var frameSchedCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.FrameSchedule)}", new gPoint(12.7, 17.6, 0), 0.1) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(frameSchedCell);
                    }

                    // Door Schedule
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.DoorScheduleHeader))
                    {
                        var DoorScheduleHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.DoorScheduleHeader)}", new gPoint(18.3, 17.9, 0), 0.17) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(DoorScheduleHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.DoorSchedule))
                    {
                        var doorSchedCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.DoorSchedule)}", new gPoint(18.3, 17.6, 0), 0.1) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(doorSchedCell);
                    }

                    // Glass Schedule
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GlassScheduleHeader))
                    {
                        var GlassScheduleHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.GlassScheduleHeader)}", new gPoint(23.6, 17.9, 0), 0.17) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(GlassScheduleHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GlassSchedule))
                    {
                        var glassSchedCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.GlassSchedule)}", new gPoint(23.6, 17.6, 0), 0.1) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(glassSchedCell);
                    }

                    //Notes
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ContractorNotesHeader))
                    {
                        var ContractorNotesHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.ContractorNotesHeader)}", new gPoint(12.7, 14.6, 0), 0.17) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(ContractorNotesHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.ContractorNotes))
                    {
                        var constractorNotesCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.ContractorNotes)}", new gPoint(12.7, 14.34, 0), 0.1) { BoxWidth = 4.6 };
                        doc.Model.Entities.Add(constractorNotesCell);
                    }

                    // Legends
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.LegendsHeader))
                    {
                        var legendsHeaderCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.LegendsHeader)}", new gPoint(18.3, 14.6, 0), 0.17) { BoxWidth = 1.9 };
                        doc.Model.Entities.Add(legendsHeaderCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.Legends))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.Legends)}", new gPoint(18.3, 14.34, 0), 0.1));
                    // Title-block values are placed at fixed points: architect and general
                    // contractor at x 21.25, drawn-by and revision date at x 21.65, the date at x
                    // 23.65 and the sheet count at x 24.05. Unlike in the 22x36 layout, they are
                    // unrotated MText.
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.Architect))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.Architect)}", new gPoint(21.25, 14.53, 0), 0.17));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GeneralContractor))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.GeneralContractor)}", new gPoint(21.25, 13.68, 0), 0.17));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.DrawnBy))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.DrawnBy)}", new gPoint(21.65, 13.14, 0), 0.1));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.RevisionDate))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.RevisionDate)}", new gPoint(21.65, 12.83, 0), 0.1));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.NumberOfSheets))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.NumberOfSheets)}", new gPoint(24.05, 11.97, 0), 0.17));
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.TheDate))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.TheDate)}", new gPoint(23.65, 13.14, 0), 0.1));

                    // Misc Notes
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.MiscNotesHeader))
                    {
                        var miscNotesCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.MiscNotesHeader)}", new gPoint(25.8, 14.6, 0), 0.17);
                        doc.Model.Entities.Add(miscNotesCell);
                    }

                    if (!string.IsNullOrWhiteSpace(coverPageInfo.MiscNotes))
                    {
                        var miscNotesTextCell = new vdMText(doc, $@"{EscapeText(coverPageInfo.MiscNotes)}", new gPoint(25.8, 14.34, 0), 0.1) { BoxWidth = 1.9 };
                        doc.Model.Entities.Add(miscNotesTextCell);
                    }

                    // The glass shop header comes last, below the misc notes at y 12.34, in 0.1
                    // text.
                    if (!string.IsNullOrWhiteSpace(coverPageInfo.GlassShopHeader))
                        doc.Model.Entities.Add(new vdMText(doc, $@"{EscapeText(coverPageInfo.GlassShopHeader)}", new gPoint(25.8, 12.34, 0), 0.1));
                }


                var fullFilePath = Path.Combine(jobPath, $"Cover Page{(saveAsDwg ? ".dwg" : ".dxf")}");

                // CreateDirectory creates jobPath and any missing parent folders, and does nothing
                // when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));

                // SaveDocumentHelper reports failure by returning false, not by throwing. The
                // failure is shown to the user and passed on as a null return, so callers must
                // check for null before using the path.
                var saveHelper = new SaveDocumentHelper();
                bool result = saveHelper.SaveDocument(doc, fullFilePath);
                if (!result)
                {
                    MessageBox.Show($"There was a problem while attempting to save the drawing file at '{fullFilePath}'");
                    return null;
                }

                return fullFilePath;
            }
            catch (Exception exception)
            {
                // throw; rethrows the original exception with its stack trace, and the finally
                // block still disposes the component.
                throw;
            }
            finally
            {
                drawingComponent.Dispose();
            }
        }

        /// <summary>
        /// Matches the GenericError handler signature. It shows the member name and message in a
        /// blocking message box, so a template load problem pauses the call until the user closes
        /// it.
        /// </summary>
        private void HandleDocumentError(object sender, string Membername, string errormessage)
        {
            MessageBox.Show($"{Membername}: {errormessage}");
        }

        /// <summary>
        /// Writes the 22x36 title-block fields as single-line vdText at height 0.24. Most are
        /// placed at rotationMatrix.Transform of a point in the unrotated frame and also get
        /// Rotation = Utils.PiOver2; the sheet count is the exception. Blank fields are skipped.
        /// GlazingContractor is written twice, at two positions and heights.
        /// </summary>
        private void Write22x36BorderData(vdDocument doc, CoverPageInfo coverPageInfo)
        {
            vdEntities entities = doc.Model.Entities;
            vdText text;

            // The matrix combines a translation by (8, 5), a Z rotation by Utils.PiOver2 and a
            // translation by (-8, -5), so each transformed point turns about a pivot tied to 8, 5
            // rather than about the origin. Changing the order of these calls moves the pivot.
            Matrix rotationMatrix = new Matrix();
            rotationMatrix.TranslateMatrix(8, 5, 0);
            rotationMatrix.RotateZMatrix(Utils.PiOver2);
            rotationMatrix.TranslateMatrix(-8, -5, 0);

            // Architect
            if (!string.IsNullOrWhiteSpace(coverPageInfo.Architect))
            {
                // Rotation is needed as well as the transformed insertion point, because the
                // transform moves only where the text starts; without it the characters would
                // still run horizontally.
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.Architect)}",
                    rotationMatrix.Transform(new gPoint(-0.8, -29.6, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            //General Contractor
            if (!string.IsNullOrWhiteSpace(coverPageInfo.GeneralContractor))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.GeneralContractor)}", rotationMatrix.Transform(new gPoint(-0.8, -30.7, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Drawn By
            if (!string.IsNullOrWhiteSpace(coverPageInfo.DrawnBy))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.DrawnBy)}", rotationMatrix.Transform(new gPoint(4.9, -29.6, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Glazing Contractor
            if (!string.IsNullOrWhiteSpace(coverPageInfo.GlazingContractor))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.GlazingContractor)}", rotationMatrix.Transform(new gPoint(-10.8, -29.7, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Project
            if (!string.IsNullOrWhiteSpace(coverPageInfo.Project))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.Project)}", rotationMatrix.Transform(new gPoint(-6.0, -29.7, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Revision Date
            if (!string.IsNullOrWhiteSpace(coverPageInfo.RevisionDate))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.RevisionDate)}", rotationMatrix.Transform(new gPoint(6.2, -30.3, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Project Number
            if (!string.IsNullOrWhiteSpace(coverPageInfo.ProjectNumber))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.ProjectNumber)}", rotationMatrix.Transform(new gPoint(6.7, -30.9, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Sheets Quantity
            if (!string.IsNullOrWhiteSpace(coverPageInfo.NumberOfSheets))
            {
                // The sheet count skips the matrix and has no Rotation, so it is written
                // horizontally at (17, -10.5) in final sheet coordinates.
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.NumberOfSheets)}", new gPoint(17, -10.5, 0), 0.24);
                entities.Add(text);
            }

            // Date
            if (!string.IsNullOrWhiteSpace(coverPageInfo.TheDate))
            {
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.TheDate)}", rotationMatrix.Transform(new gPoint(6.2, -30, 0)), 0.24)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }

            // Glazing Contractor
            if (!string.IsNullOrWhiteSpace(coverPageInfo.GlazingContractor))
            {
                // A second copy of the glazing contractor, at unrotated point (-8.9, 2.34) and the
                // larger 0.28 height. Both copies depend on the same field.
                text = new vdText(doc, $@"{EscapeText(coverPageInfo.GlazingContractor)}", rotationMatrix.Transform(new gPoint(-8.9, 2.34, 0)), 0.28)
                {
                    Rotation = Utils.PiOver2
                };
                entities.Add(text);
            }
        }
    }
}
