using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Models;
using FendeVio.UI.Common;
using FendeVio.UI.Main.UI.CoverPage;
using Eyeshot = devDept.Eyeshot;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Static helpers that put a CAD title block onto every shop drawing sheet and let the user
    /// pick the title block file.
    /// </summary>
    public static class TitleBlockHelpers
    {
        /// <summary>
        /// Loads a single DWG or DXF title block file into the workspace, fills in attribute values,
        /// swaps in any custom image placeholders, and stamps sheet number / total / scale onto
        /// every sheet except the cover page. The title block is built once and then reused as a
        /// block reference for every sheet.
        /// </summary>
        public static void AddTitleBlocks(
            Eyeshot.Control.Drawing drawing,
            Job job,
            IErrorLogger errorLogger,
            IMessageDialog messageDialog,
            string titleBlockFilePath,
            double margin,
            bool isFraction,
            HashSet<string> scaledSheets,
            Func<string, string> getScaleText,
            int startingSheetNumber = 1,
            bool includeCoverPage = false)
        {
            if (drawing == null)
                return;

            if (string.IsNullOrEmpty(titleBlockFilePath))
                return;

            // Snapshot the current state of the drawing/document so that if reading or modifying the title block fails,
            // we can rollback any 'dirty' entities or blocks that were added to the document, preventing corruption.
            var originalActiveSheet = drawing.ActiveSheet;
            // Entities and block names are snapshotted by identity and by case-insensitive name,
            // so any rollback removes only what this call added.
            var originalEntities = new HashSet<Entity>(drawing.Entities);
            // Block names compare case-insensitively, so a block that differs from an existing one
            // only by case is treated as existing and is kept on rollback.
            var originalBlockNames = new HashSet<string>(drawing.Blocks.Select(b => b.Name), StringComparer.OrdinalIgnoreCase);

            // Every early exit after this point, expected or not, goes through RollbackTitleBlock
            // so the drawing never keeps a half-added title block.
            try
            {
                // Check existance right away before attempting to add
                if (!File.Exists(titleBlockFilePath))
                {
                    if (messageDialog != null)
                        messageDialog.ShowMessage("could not add Title Block\r\nfile path isn't valid.");
                    return;
                }
                var fileExtension = Path.GetExtension(titleBlockFilePath);
                if (!fileExtension.Equals(".dwg", StringComparison.OrdinalIgnoreCase) &&
                    !fileExtension.Equals(".dxf", StringComparison.OrdinalIgnoreCase))
                {
                    if (messageDialog != null)
                        messageDialog.ShowMessage("unable to add Title Block\r\nfile extension isn't dwg or dxf.");
                    return;
                }

                // Switch out of paper space before reading the title block, since the read inserts
                // entities and blocks into the active sheet's context.
                drawing.ActiveSheet = null;

                ReadAutodesk dxfReader;
                // The file description only tags the traced phases below; it plays no part in
                // reading the file.
                var titleBlkDesc = NativeDrawingTracer.DescribeFile(titleBlockFilePath);
                try
                {
                    using (NativeDrawingTracer.Phase("TitleBlock.ReadAutodesk.DoWork", titleBlkDesc))
                    {
                        dxfReader = new ReadAutodesk(titleBlockFilePath, null, false, false);
                        dxfReader.DoWork();
                    }
                    // Sync everything read from the file (layers, text styles, blocks, etc.) into the drawing's document.
                    using (NativeDrawingTracer.Phase("TitleBlock.FillAllCollectionsData", titleBlkDesc))
                        dxfReader.FillAllCollectionsData(drawing.Document, conflictPolicy.Merge);
                }
                catch (FileNotFoundException ex) when (ex.Message.Contains("CopyModules.dll"))
                {
                    if (messageDialog != null)
                        messageDialog.ShowMessage("The FendeVio application file 'CopyModules.dll' is missing but is required to load your Title Block. This specific issue typically occurs because your Anti-Virus software on your machine has incorrectly flagged and quarantined it. To stop seeing this message, add an exclusion for this file to your Anti-Virus software or uncheck the title block setting.");
                    RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
                    return;
                }
                catch (IOException ioEx) when (ioEx.Message.Contains("being used by another process"))
                {
                    if (messageDialog != null)
                        messageDialog.ShowMessage("The Title Block file is currently in use by another program and cannot be opened for reading into your shop drawings. This is typically because it is open in AutoCAD or a similar CAD program.");
                    RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
                    return;
                }
                catch (Exception ex)
                {
                    if (errorLogger != null)
                        errorLogger.Catch2(ex, false, new Dictionary<string, object> { { "TitleBlockFilePath", titleBlockFilePath } });
                    if (messageDialog != null)
                        messageDialog.ShowMessage("FendeVio could not read your Title Block file, so it was left off these shop drawings. The file may be corrupt, an unsupported version, or open in another program. The rest of the drawings were generated normally.");
                    RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
                    return;
                }

                // Catch malformed or missing DWGs/DXFs gracefully before calling methods like ToList() on null entity collections (ArgumentNullException).
                if (dxfReader.Entities == null)
                {
                    if (messageDialog != null)
                        messageDialog.ShowMessage("The DWG/DXF failed to load bad path, locked file, missing dependency, parse failure.\nPlease make sure no other program has the file open and try again.");
                    RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
                    return;
                }

                // Pull the existing title-block attributes out of the job. The user may have edited
                // these through the title block editor before opening a title block file, so we always
                // start from what's stored on the job rather than re-reading the file's defaults.
                var coverPageAttrs = job.NewTitleBlockAttributes.Select(i => new CoverPageAttributeViewModel(i.Anchor, i.Title, i.Body, i.IsTitleBlockEntity)).ToList();

                // Grab every Attribute entity (Eyeshot's TEXT-with-anchor type) from the freshly loaded
                // title block. Iterate over a snapshot so we can safely modify the source collection
                // as we go.
                List<Eyeshot.Entities.Attribute> titleBlkAttributes = dxfReader.Entities.OfType<Eyeshot.Entities.Attribute>().ToList();
                // Only Attribute entities are walked here; replacing one in dxfReader.Entities
                // leaves this snapshot list unchanged, so the loop count stays fixed.
                for (int i = 0; i < titleBlkAttributes.Count(); i++)
                {
                    // Every text on the title block defaults to hiding...some files
                    // have bad attributes flags so to be sure we'll explicitly set the flags
                    // to hide everything and explicitly set the standard default values that
                    // need to be visible...SHEET_NUMBER, TOTAL_SHEETS, and SCALE
                    Eyeshot.Entities.Attribute tbAtt = titleBlkAttributes[i];
                    tbAtt.Visible = false;

                    // look for the matching attribute in job.NewTitleBlockAttributes
                    var coverPageAtt = coverPageAttrs.FirstOrDefault(i => i.IsBaseAnchor(tbAtt.TextString));
                    // Underscores become spaces so "SHEET_NUMBER" and "SHEET NUMBER" both match;
                    // the forms without spaces are listed separately.
                    string txt = tbAtt.TextString.Replace("_", " ");
                    // An attribute stays visible when it is one of the sheet-number, total or
                    // scale anchors, whether or not the job already has an entry for it.
                    if ((coverPageAtt == null &&
                        (txt == "SHEET NUMBER" || txt == "SHEETNUMBER" ||
                        txt == "TOTAL SHEETS" || txt == "TOTALSHEETS" || txt == "SCALE")) ||
                        (coverPageAtt != null &&
                        (coverPageAtt.BaseAnchor == "SHEET NUMBER" || coverPageAtt.BaseAnchor == "SHEETNUMBER" ||
                        coverPageAtt.BaseAnchor == "TOTAL SHEETS" || coverPageAtt.BaseAnchor == "TOTALSHEETS" ||
                        coverPageAtt.BaseAnchor == "SCALE")))
                    { // if the title block attribute is a default attribute...make it visible
                        tbAtt.Visible = true;
                    }
                    else
                    {
                        // The attribute exists in the title block but isn't in the job's saved
                        // attribute list yet (e.g. someone's just installed a new title block).
                        // Create a default job entity for it so the user can fill it in later
                        // via the title block editor.

                        // Create a default entity to save 
                        if (coverPageAtt == null)
                            coverPageAttrs.Add(new CoverPageAttributeViewModel(tbAtt.TextString, job, true));

                        // Extract the Plane data structure from the native Eyeshot Attribute
                        Plane attPlane = tbAtt.Plane;

                        string strAnchor = tbAtt.TextString;
                        CoverPageAttributeViewModel atr = coverPageAttrs.FirstOrDefault(i => i.IsBaseAnchor(strAnchor));
                        if (atr != null)
                        {
                            string multilineStr = atr?.GetStringFromFullAnchor(strAnchor);

                            // The line spacing is 1.2 times the text height, so a 0.1 text height
                            // gives a 0.12 line spacing.
                            MultilineText mtext = new MultilineText(attPlane, multilineStr, 50, tbAtt.Height, tbAtt.Height * 1.2, tbAtt.Alignment);

                            // Find the index of the original line of text in the title block collection
                            // and replace it with the new multiline mtext entity, preserving its position.
                            var entitiesList = dxfReader.Entities.ToList();
                            // IndexOf on a copy gives the position in dxfReader.Entities, since
                            // the copy has the same order; when the attribute is not found, the
                            // hidden attribute stays in place.
                            int iIndex = entitiesList.IndexOf(tbAtt);
                            if (iIndex >= 0)
                                dxfReader.Entities[iIndex] = mtext;
                        }
                    }
                }

                // check JOB for any image mappings and swap them in for the IMG_PLACEHOLDER blocks of the title block
                var imagesList = job.TitleBlockImageMappings?.Where(i => i != null).Select(i => new ImageMapViewModel(i, job, null)).ToList() ?? new List<ImageMapViewModel>();
                // Matching uses Contains, so any block name with IMG_PLACEHOLDER inside it counts;
                // the image lookup below needs the exact full block name.
                var imagePlaceholders = dxfReader.Entities.OfType<BlockReference>().Where(b => b.BlockName.Contains("IMG_PLACEHOLDER")).ToList();
                if (imagePlaceholders != null)
                {
                    foreach (var placeholder in imagePlaceholders)
                    {
                        using (NativeDrawingTracer.Phase("TitleBlock.Placeholder.Regen"))
                            placeholder.Regen(new RegenParams(0.01, drawing));
                        Point3D insPt = placeholder.InsertionPoint;
                        // The picture takes the placeholder's box size, for example a box from x 2
                        // to x 5 gives a width of 3.
                        double width = placeholder.BoxMax.X - placeholder.BoxMin.X;
                        double height = placeholder.BoxMax.Y - placeholder.BoxMin.Y;

                        // 3. COORDINATE SETUP: Define the plane anchor for the picture (Drawn with normal X = 0, Y = 0, Z = 1)
                        Plane imagePlane = new Plane(insPt, Vector3D.AxisZ);

                        // 4. VISIBILITY SWITCH: Hide the native placeholder box
                        placeholder.Visible = false;

                        // 5. REPLACEMENT STREAM: Hand the raw bytes from the map to Eyeshot's rendering engine
                        var imgMapping = imagesList.FirstOrDefault(i => i.AnchorName == placeholder.BlockName);
                        if (imgMapping != null)
                        {
                            Byte[] rawBytes = imgMapping.RawBytes;
                            if (rawBytes != null)
                            {
                                // Create the raster reference container
                                Picture logoPicture = new Picture(imagePlane, width, height, rawBytes, false);

                                // rotate the image if the user rotated the placeholders
                                if (placeholder.Transformation.HasRotation == true)
                                {
                                    Transformation m = placeholder.Transformation;
                                    // The first column of the matrix is the rotated X axis, so its
                                    // signed angle from X gives the rotation; for example, a
                                    // column of (0,1) gives 90 degrees.
                                    Vector2D rotationAxis = new Vector2D(m[0, 0], m[1, 0]);
                                    double rAngle = Vector2D.SignedAngleBetween(Vector2D.AxisX, rotationAxis);

                                    Transformation logoTransform = new Transformation();
                                    logoTransform.Rotation(rAngle, Vector3D.AxisZ, insPt);
                                    logoPicture.TransformBy(logoTransform);
                                }

                                // Push it directly into the active live canvas workspace for real-time viewing
                                drawing.Entities.Add(logoPicture);
                            }
                        }
                    }
                }

                // Now stuff all of these title block entities into the primary drawing.
                foreach (var ent in dxfReader.Entities)
                {
                    // skip any bad text entities with null strings (it crashes Eyeshot viewport when regens or checks the bounding box)
                    var txt = ent as Eyeshot.Entities.Text;
                    // Only Text entities with an empty or null string are skipped; every other
                    // entity is added.
                    if (txt == null || !(string.IsNullOrEmpty(txt.TextString)))
                    {
                        // try to load the title block entities into the curring drawing viewport
                        try
                        {
                            // A single entity that fails to add is dropped, and the rest of the
                            // title block still goes on.
                            drawing.Entities.Add(ent);
                        }
                        catch (Exception ex) // added to handle malformed title blocks and continue with adding shop drawings
                        {
                            // anything is better than crashing and never reaching the shop drawings from a corrupt title block file
                        }
                    }
                }

                // Convert the by-layer colors to black in the drawing, otherwise cads set their default color to white or whatever background color they use
                SetEntityColors(drawing);

                // wrap the entire title block collection into a single block so every sheet just inserts that one block reference (way faster)
                Block titleBlk = new Block("TitleBlock_WBP", linearUnitsType.Inches);
                drawing.Blocks.Add(titleBlk);
                // Everything in drawing.Entities at this point becomes part of the block,
                // including any entities that were there before this call.
                titleBlk.Entities.AddRange(drawing.Entities);

                // Apply the title block block reference to each sheet
                int sheetsAdded = startingSheetNumber;
                // The total counts every sheet, including one named "Cover Page" even though it
                // gets no title block, plus one when includeCoverPage is set. For example, 5
                // sheets with the cover page included gives a total of 6.
                int totalSheets = drawing.Sheets.Count() + (includeCoverPage == true ? 1 : 0);
                foreach (var sheet in drawing.Sheets.Where(s => s.Name != "Cover Page"))
                {
                    drawing.ActiveSheet = sheet;
                    BlockReference block = new BlockReference(margin, margin, 0, "TitleBlock_WBP", 0);

                    // Set the default attributes for each sheet block reference
                    block.Attributes.Add("SHEET_NUMBER", sheetsAdded.ToString());
                    // Both the underscore and no-space spellings are filled, so title blocks using
                    // either name get a value.
                    block.Attributes.Add("SHEETNUMBER", sheetsAdded.ToString());
                    block.Attributes.Add("TOTAL_SHEETS", totalSheets.ToString());
                    block.Attributes.Add("TOTALSHEETS", totalSheets.ToString());
                    // Some attributes are based on user inputs...we'll explicitly add the value here,
                    // though, it's stupid because if a new attribute is introduced
                    // it won't show up for users until we rebuild and redeploy to everyone :-(
                    string scale = getScaleText(sheet.Name);
                    block.Attributes.Add("SCALE", scale);
                    sheetsAdded++;
                    // Add the actual block reference to the drawing
                    drawing.Entities.Add(block);
                    using (NativeDrawingTracer.Phase("TitleBlock.Sheet.Regen"))
                        drawing.Entities.Regen();
                }
            }
            catch (FileNotFoundException ex) when (ex.Message.Contains("CopyModules.dll"))
            {
                if (messageDialog != null)
                    messageDialog.ShowMessage("The FendeVio application file 'CopyModules.dll' is missing but is required to load your Title Block. This specific issue typically occurs because your Anti-Virus software on your machine has incorrectly flagged and quarantined it. To stop seeing this message, add an exclusion for this file to your Anti-Virus software or uncheck the title block setting.");
                RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
            }
            catch (IOException ioEx) when (ioEx.Message.Contains("being used by another process"))
            {
                if (messageDialog != null)
                    messageDialog.ShowMessage("The Title Block file is currently in use by another program and cannot be opened for reading into your shop drawings. This is typically because it is open in AutoCAD or a similar CAD program.");
                RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
            }
            catch (Exception ex)
            {
                if (errorLogger != null)
                    errorLogger.Catch2(ex, false, new Dictionary<string, object> { { "TitleBlockFilePath", titleBlockFilePath } });
                if (messageDialog != null)
                    messageDialog.ShowMessage("Something went wrong while adding your Title Block, so it was left off these shop drawings. The rest of the drawings were generated normally.");
                RollbackTitleBlock(drawing, originalActiveSheet, originalEntities, originalBlockNames);
            }
        }

        /// <summary>
        /// Safely rolls back and undoes changes made to the drawing if reading or modifying the Title Block fails.
        /// Prevents partial state/corruption of the drawing object by removing any entities or block definitions added during the attempt.
        /// </summary>
        private static void RollbackTitleBlock(
            devDept.Eyeshot.Control.Drawing drawing,
            devDept.Eyeshot.Sheet originalActiveSheet,
            System.Collections.Generic.HashSet<devDept.Eyeshot.Entities.Entity> originalEntities,
            System.Collections.Generic.HashSet<string> originalBlockNames)
        {
            // Rollback never throws; a failure partway through leaves whatever it had not yet
            // removed.
            try
            {
                // Remove newly added entities
                for (int i = drawing.Entities.Count - 1; i >= 0; i--)
                {
                    if (!originalEntities.Contains(drawing.Entities[i]))
                        drawing.Entities.RemoveAt(i);
                }

                // Remove newly added blocks
                for (int i = drawing.Blocks.Count - 1; i >= 0; i--)
                {
                    if (!originalBlockNames.Contains(drawing.Blocks[i].Name))
                        drawing.Blocks.RemoveAt(i);
                }

                // Restore original active sheet
                drawing.ActiveSheet = originalActiveSheet;
            }
            catch (Exception)
            {
                // Swallow rollback exceptions to ensure it remains safe
            }
        }

        // Loop thru each entity and set the color of any entities that take their color from
        // their layer to be black so they show up with a visible color
        private static void SetEntityColors(Eyeshot.Control.Drawing drawing)
        {
            // Only byLayer entities change; entities with an explicit color keep it.
            foreach (var entity in drawing.Entities)
            {
                if (entity.ColorMethod == colorMethodType.byLayer)
                {
                    entity.Color = System.Drawing.Color.Black;
                }
            }
        }

        /// <summary>
        /// Opens a file-browse dialog for choosing a title block, defaulting to the
        /// user's FendeVio Title Blocks folder, and offers to match the paper size and
        /// orientation to the dimensions found in the chosen file's name.
        /// </summary>
        public static string BrowseForTitleBlock(IFileService fileService, string currentTitleBlockFilePath, List<PaperSizeViewModel> paperSizes, PaperSizeViewModel selectedPaperSize, PaperOrientations currentOrientation, out PaperSizeViewModel newPaperSize, out PaperOrientations? newOrientation)
        {
            newPaperSize = null;
            newOrientation = null;
            // The folder is created if missing, so the dialog always opens on a folder that
            // exists.
            string initialDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FendeVio\\16\\Title Blocks");
            if (!System.IO.Directory.Exists(initialDir))
            {
                System.IO.Directory.CreateDirectory(initialDir);
            }

            // When the dialog is cancelled, the current path is used and is still checked for a
            // size match.
            string path = fileService.OpenFileDialog("CAD Files|*.dxf;*.dwg", initialDir) ?? currentTitleBlockFilePath;
            if (!string.IsNullOrEmpty(path))
            {
                // Extract dimensions and orientation from file name
                var (width, height, isPortrait) = FileNameParsingUtils.ExtractDimensions(path);

                PaperSizeViewModel detectedSize = null;
                if (width.HasValue && height.HasValue)
                {
                    // Find matching paper size in UI (e.g., 36" width + 24" height)
                    detectedSize = paperSizes?.FirstOrDefault(ps => Math.Abs(ps.PaperSize.Width - (width.Value * 100)) < 1.0 && Math.Abs(ps.PaperSize.Height - (height.Value * 100)) < 1.0);
                }

                if (detectedSize != null || isPortrait != null)
                {
                    PaperOrientations detectedOrientation;
                    if (isPortrait != null)
                        detectedOrientation = (isPortrait == true) ? PaperOrientations.Portrait : PaperOrientations.Landscape;
                    else
                        detectedOrientation = currentOrientation;

                    // Check if size or orientation differs from current selections
                    if (detectedSize == selectedPaperSize && currentOrientation == detectedOrientation)
                    {
                        return path;
                    }

                    string orText = isPortrait != null ? (isPortrait == true ? "Portrait" : "Landscape") : "(unchanged)";
                    // When both sizes are known, this prints as, for example, "36x24 in".
                    string szText = detectedSize != null ? $"{width}x{height} in" : "(unchanged)";

                    // Prompt the user
                    var result = MessageBox.Show($"The selected title block appears to be {szText} {orText}.\nWould you like to update your paper size and orientation to match?", "Update Paper Settings?", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Return the detected size and orientation to update the UI bindings
                        if (detectedSize != null)
                            newPaperSize = detectedSize;
                        if (isPortrait != null)
                            newOrientation = (isPortrait == true) ? PaperOrientations.Portrait : PaperOrientations.Landscape;
                    }
                }
            }

            return path;
        }
    }
}
