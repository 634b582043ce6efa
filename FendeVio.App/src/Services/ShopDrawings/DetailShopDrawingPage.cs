/*
 * Lays out a page of detail drawings: the system description as a heading at the printable area's
 * top-left, then a copy of each drawing's insert, optionally with a circled label below it.
 * Inserts and labels are gathered into one selection and moved together so their combined centre
 * lands on DrawingArea's centre. Callout sizes in settings are in paper inches and are scaled to
 * drawing units by 100.
 */
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using FendeVio.App.Views.ShopDrawings;
using FendeVio.Entities;

namespace FendeVio.App.Services.ShopDrawings
{
    public class DetailShopDrawingPage : ShopDrawingPage
    {
        private const double SpaceBetweenDetailAndCalloutLabel = 0.1;
        private const int UNITS_PER_INCH_ON_PAPER = 100;

        public string SystemDescription { get; set; }

        public double HeadingTextHeight { get; set; }

        public int PageNumber { get; set; }

        public override string Description
        {
            get
            {
                // Only later pages get a suffix: page 1 gives the bare description, while page 3
                // gives "SYSTEM p3".
                if (PageNumber > 1)
                {
                    return $"{SystemDescription} p{PageNumber}";
                }
                return SystemDescription ?? "";
            }
        }

        public override void DrawToLayout(vdLayout layout, ShopDrawingSettings settings)
        {
            DrawDetailPageHeading(layout);
            AddDrawingBlocks(layout, settings);
        }

        private void AddDrawingBlocks(vdLayout layout, ShopDrawingSettings settings)
        {
            // Labels need the option turned on and a positive diameter and text height; a zero
            // size skips them for every drawing.
            bool generateCalloutLabel = settings.GenerateDetailCalloutLabels && settings.CalloutDiameter > 0 && settings.CalloutTextHeight > 0;
            vdSelection drawingSelection = new vdSelection();
            foreach (ShopDrawing detailDrawing in Drawings)
            {
                vdInsert insert = (vdInsert) detailDrawing.Insert.Clone(layout.Document);
                layout.Entities.Add(insert);
                drawingSelection.Add(insert);
                if (generateCalloutLabel)
                {
                    // Every drawing must be a DetailShopDrawing here, or the cast throws.
                    GenerateCalloutLabel(layout, settings, (DetailShopDrawing) detailDrawing, insert.BoundingBox);
                    // GenerateCalloutLabel adds the circle first and the text last, so the two
                    // newest entities are this drawing's label.
                    drawingSelection.Add(layout.Entities[layout.Entities.Count - 1]); // Text
                    drawingSelection.Add(layout.Entities[layout.Entities.Count - 2]); // Circle
                }
            }
            
            layout.Document.CommandAction.CmdMove(drawingSelection, drawingSelection.GetBoundingBox().MidPoint, DrawingArea.MidPoint);
        }

        private void GenerateCalloutLabel(vdLayout layout, ShopDrawingSettings settings, DetailShopDrawing drawing, Box drawingBounds)
        {
            double circleRadius = settings.CalloutDiameter/2d;
            // Example: diameter 0.5 gives radius 0.25, so the centre is (0.1 + 0.25) × 100 = 35
            // units below the detail, and the circle's top is 10 units below it.
            gPoint calloutLabelCenter = new gPoint(drawingBounds.MidPoint.x, drawingBounds.Bottom - (SpaceBetweenDetailAndCalloutLabel + circleRadius) * UNITS_PER_INCH_ON_PAPER);
            vdCircle circle = new vdCircle(layout.Document, calloutLabelCenter, circleRadius * UNITS_PER_INCH_ON_PAPER);
            layout.Entities.Add(circle);
            DetailShopDrawing detailDrawing = drawing;
            vdText text = new vdText(layout.Document, detailDrawing.Label, calloutLabelCenter, settings.CalloutTextHeight * UNITS_PER_INCH_ON_PAPER);
            text.HorJustify = VdConstHorJust.VdTextHorMid;
            text.VerJustify = VdConstVerJust.VdTextVerMid;
            layout.Entities.Add(text);
        }

        private void DrawDetailPageHeading(vdLayout layout)
        {
            Box printableArea = layout.Printer.GetPrintableArea();
            // HeadingTextHeight is used as given, not multiplied by 100 like the callout sizes.
            var title = new vdText(layout.Document, SystemDescription, new gPoint(printableArea.Left, printableArea.Top), HeadingTextHeight, VdConstHorJust.VdTextLeft, VdConstVerJust.VdTextTop, null);
            layout.Entities.Add(title);
        }
    }
}
