/*
 * Lays out an elevation sheet: an optional title block at the bottom-left of the printable area,
 * filled with job, sheet and company attributes, then copies of each elevation's insert moved as
 * one group onto the centre of DrawingArea. The title block is read from a .dwg or .dxf file into
 * a temporary document once and kept in the destination document as a block named after the file,
 * so later sheets reuse it. Job and elevation data for the title block come from the first drawing
 * on the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using vdDXF;
using FendeVio.App.Views.ShopDrawings;
using FendeVio.Entities;
using vdxFcnv;

namespace FendeVio.App.Services.ShopDrawings
{
    public class ElevationShopDrawingPage : ShopDrawingPage
    {
        public ElevationShopDrawingPage() : base()
        {
            Drawings = new List<ShopDrawing>();
        }

        /// <summary>
        /// Builds a single-elevation page; pageNumber becomes SheetNumber for the title block and
        /// the group name.
        /// </summary>
        public ElevationShopDrawingPage(Elevation elevation, vdInsert insert, int pageNumber) : this()
        {
            Drawings.Add(new ElevationShopDrawing(elevation, insert));
            SheetNumber = pageNumber;
        }

        public User User { get; set; }

        public int SheetNumber { get; set; }

        public int TotalSheets { get; set; }

        public string TitleBlockFilePath { get; set; }

        public override string Description
        {
            get
            {
                // Zero drawings give null, one gives the elevation's name, and two or more give a
                // name such as "Elevation Group 4" from SheetNumber.
                if (Drawings.Count == 0)
                {
                    return null;
                }
                if (Drawings.Count == 1)
                {
                    return ((ElevationShopDrawing) Drawings.First()).Elevation.Name;
                }
                return $"Elevation Group {SheetNumber}";
            }
        }

        public override void DrawToLayout(vdLayout layout, ShopDrawingSettings settings)
        {
            AddTitleBlockIfRequested(layout);
            AddDrawingBlocks(layout);
        }

        private void AddDrawingBlocks(vdLayout layout)
        {
            vdSelection drawingSelection = new vdSelection();
            foreach (ShopDrawing shopDrawing in Drawings)
            {
                vdInsert insert = (vdInsert) shopDrawing.Insert.Clone(layout.Document);
                layout.Entities.Add(insert);
                drawingSelection.Add(insert);
            }

            var midPoint = drawingSelection.GetBoundingBox().MidPoint;
            // Moving from the group's bounding-box centre to DrawingArea's centre keeps the
            // drawings' relative positions while centring them as a whole.
            layout.Document.CommandAction.CmdMove(drawingSelection, midPoint, DrawingArea.MidPoint);
        }

        private void AddTitleBlockIfRequested(vdLayout layout)
        {
            // Layer 0 is made active before anything is added, even when no title block is drawn.
            layout.Document.ActiveLayer = layout.Document.Layers[0];
            if (TitleBlockFilePath == null)
            {
                // No title block file was provided.
                return;
            }

            // Example: a TitleBlockFilePath ending in "TitleA.dwg" looks for a block named
            // "TitleA", so files with the same name in other folders or with other extensions
            // share one block.
            vdBlock block = layout.Document.Blocks.FindName(Path.GetFileNameWithoutExtension(TitleBlockFilePath));
            if (block == null)
            {
                // The title block hasn't been inserted into the destination document yet.
                // We need to load it into a temporary document and find the block from there, then import it into the destination document.
                block = AddBlockToDocument(TitleBlockFilePath, layout.Document);
            }
            if (block == null || Drawings.Count == 0)
            {
                // The title block file COULD HAVE BEEN provided but we still don't have an appropriate title block to insert.
                return;
            }

            vdInsert insert = new vdInsert(layout.Document);
            insert.Block = block;
            insert.Xscale = 100;
            insert.Yscale = 100;
            insert.Zscale = 100;
            FendeVio.Entities.Elevation elevation = ((ElevationShopDrawing) Drawings.First()).Elevation;
            FendeVio.Entities.Job job = elevation.Job;
            Box printableArea = layout.Printer.GetPrintableArea();
            insert.InsertionPoint = new gPoint(printableArea.Left, printableArea.Bottom);
            // Default attributes are created first so the SetAttribValue calls below have
            // attributes to fill.
            insert.CreateDefaultAttributes();
            insert.SetAttribValue("SHEETNUMBER", SheetNumber.ToString());
            insert.SetAttribValue("TOTALSHEETS", TotalSheets.ToString());
            // Elevation name and sort index only go on single-elevation sheets; group sheets leave
            // them at their defaults.
            if (Drawings.Count == 1)
            {
                insert.SetAttribValue("ELEVATIONNAME", elevation.Name);
                insert.SetAttribValue("ELEVATIONSORT", elevation.SortIndex.ToString());
            }
            insert.SetAttribValue("JOBNUMBER", job.CoverPageData?.ProjectNumber ?? string.Empty);
            // Without cover page data or a DrawnBy value, the user's full name fills ESTIMATOR, so
            // User must be set.
            insert.SetAttribValue("ESTIMATOR", job.CoverPageData?.DrawnBy ?? User.FullName);
            insert.SetAttribValue("JOBNAME", job.Name ?? string.Empty);
            insert.SetAttribValue("ARCHITECT", job.CoverPageData?.Architect ?? string.Empty);
            insert.SetAttribValue("CONTRACTOR", job.CoverPageData?.GeneralContractor ?? string.Empty);
            insert.SetAttribValue("GLAZINGCONTRACTOR", job.CoverPageData?.GlazingContractor ?? string.Empty);
            // The date uses the current culture's short format at the moment of drawing.
            insert.SetAttribValue("CURRENTDATE", DateTime.Now.ToShortDateString());
            insert.SetAttribValue("ADDRESS1", Company?.AddressLine1 ?? string.Empty);
            insert.SetAttribValue("ADDRESS2", Company?.AddressLine2 ?? string.Empty);
            insert.SetAttribValue("ADDRESS3", Company?.AddressLine3 ?? string.Empty);
            // Custom attributes are applied after the built-in ones, so one with the same name,
            // such as JOBNAME, overwrites the built-in value. A null XAttributes, which the editor
            // allows, adds no custom attributes.
            if (job.XAttributes != null)
            foreach (var keyValuePair in job.XAttributes)
            {
                insert.SetAttribValue(keyValuePair.Key, keyValuePair.Value ?? string.Empty);
            }
            layout.Entities.Add(insert);
        }

        private vdBlock AddBlockToDocument(string filePath, vdDocument targetDocument)
        {
            // The temporary component is disposed at the end of the using block; the returned
            // block belongs to targetDocument.
            using (vdDocumentComponent component = new vdDocumentComponent())
            {
                vdDocument temporaryDocument = component.Document;
                temporaryDocument.ClearAll();
                temporaryDocument.Openflags = temporaryDocument.Openflags | vdDocument.OpenFlagsEnum.Opensilentnoerror;
                temporaryDocument.Openflags = temporaryDocument.Openflags | vdDocument.OpenFlagsEnum.Opennohide;
                bool result = false;
                // Only .dwg and .dxf extensions, in any letter case, are loaded; any other
                // extension leaves result false and returns null, so no title block is drawn.
                string extension = Path.GetExtension(filePath);
                if (string.Equals(extension, ".dwg", StringComparison.OrdinalIgnoreCase))
                {
                    result = ConversionUtilities.OpenDwg(component.Document, filePath);
                }
                else if (string.Equals(extension, ".dxf", StringComparison.OrdinalIgnoreCase))
                {
                    result = new vdDXFopen().LoadDXF(component.Document, filePath);
                }
                if (result)
                {
                    // The block is named after the file name without extension, matching the
                    // FindName lookup in AddTitleBlockIfRequested.
                    return targetDocument.Blocks.AddFromDocument(Path.GetFileNameWithoutExtension(filePath), component.Document, true);
                }
            }
            return null;
        }
    }
}
