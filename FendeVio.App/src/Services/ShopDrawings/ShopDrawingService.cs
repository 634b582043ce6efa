/*
 * Turns elevation models into shop drawing pages in a VectorDraw document. Detail and system
 * detail drawings are compiled from DWG or DXF files named by frames, door frames and doors; each
 * file becomes a named block in the target document, or an existing block is reused. The Generate
 * and Group methods then place inserts of these blocks onto pages. Blocks are packed in rows from
 * the top-left of a printable area, wrapping to a new row and then to a new page, while a block
 * that is too large, or any block when the scale is zero, gets its own page scaled to fit and
 * centred. CompileDetailDrawings stores its list in _detailDrawingsCache, which detail page
 * generation and the file freshness check both read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using vdDXF;
using vdxFcnv;
using FendeVio.Entities;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using FendeVio.App.Views.ShopDrawings;

namespace FendeVio.App.Services.ShopDrawings
{
    public class ShopDrawingService : IShopDrawingService
    {
        private const double HINCH_TO_MM = 0.254;
        private const double HINCH_TO_INCH = 0.01;
        /// <summary>
        /// Multiplier from drawing units times scale to page units: a 10-unit-wide block at scale
        /// 0.5 spans 10 × 0.5 × 100 = 500 on the page. Elevation layout and fit-to-page use it;
        /// detail row layout applies DetailScale directly and uses it only for the spacing and
        /// callout settings.
        /// </summary>
        private const double PAPER_UNITS_PER_INCH = 100;
        private const double HEADING_TEXT_HEIGHT = 0.2;
        /// <summary>
        /// Gap added below a row together with the callout diameter when callout labels are
        /// generated; both are multiplied by PAPER_UNITS_PER_INCH.
        /// </summary>
        private const double SpaceBetweenDetailAndCalloutLabel = 0.1;
        /// <summary>
        /// Replaced as a whole by each CompileDetailDrawings call. GenerateDetailShopDrawingPages
        /// lays out only this list, so before any compile it yields no pages, and
        /// DetailFileCacheIsUpToDate reads LastReadFromDisk from it.
        /// </summary>
        private List<DetailDrawing> _detailDrawingsCache { get; set; } = new List<DetailDrawing>();

        /// <summary>
        /// Layers and dimension styles are created first because every visibility setting below
        /// looks its layer up by name. LayerBubbles is on when elevation bubbles are wanted or
        /// either detail option is on, and LayerMetal, LayerStops, LayerExclude and LayerArches all
        /// follow the single ShowLayerMetal setting.
        /// </summary>
        public void InitializeDocument(vdDocument document, DrawingSettings drawingSettings, ShopDrawingSettings shopDrawingSettings)
        {
            FendeVio.Services.Drawing.ElevationDrawingService service = new FendeVio.Services.Drawing.ElevationDrawingService();

            service.CreateLayers(document);
            service.SetDimensionStyles(document, drawingSettings);

            document.Layers.FindName("LayerGlass").On = drawingSettings.ShowLayerGlass;
            document.Layers.FindName("LayerNumbers").On = shopDrawingSettings.ShowPanelNumbers;
            document.Layers.FindName("LayerBubbles").On = drawingSettings.DrawElevationBubbles || shopDrawingSettings.IncludeSystemDetail || shopDrawingSettings.IncludeDetails;
            document.Layers.FindName("LayerLabels").On = drawingSettings.ShowLayerGlassLabels;
            document.Layers.FindName("LayerGlassSize").On = drawingSettings.ShowLayerGlassSizes;
            document.Layers.FindName("LayerFaceCover").On = drawingSettings.ShowLayerFaceCovers;
            document.Layers.FindName("LayerDimsLft").On = drawingSettings.ShowLayerLeftDimensions;
            document.Layers.FindName("LayerDimsRgt").On = drawingSettings.ShowLayerRightDimensions;
            document.Layers.FindName("LayerDimsTop").On = drawingSettings.ShowLayerTopDimensions;
            document.Layers.FindName("LayerWindows").On = drawingSettings.ShowLayerCaulkJoint;
            document.Layers.FindName("LayerMetal").On = drawingSettings.ShowLayerMetal;
            document.Layers.FindName("LayerStops").On = drawingSettings.ShowLayerMetal;
            document.Layers.FindName("LayerExclude").On = drawingSettings.ShowLayerMetal;
            document.Layers.FindName("LayerArches").On = drawingSettings.ShowLayerMetal;
            document.Layers.FindName("LayerDoors").On = drawingSettings.ShowLayerDoors;
        }

        /// <summary>
        /// Packs elevation blocks left to right in rows from the top-left of printableArea, with y
        /// moving down after each row, and starts a new page when a block would cross the bottom.
        /// Page counter values are given as pages close, so a single-drawing page made mid-way
        /// comes first: with A fitting and B oversized, B's page gets 1 and A's page gets 2, and
        /// they are listed in that order.
        /// </summary>
        public List<ElevationShopDrawingPage> GroupElevationDrawingsOnPages(
            List<ElevationDrawing> drawingBlocks,
            Box printableArea,
            double desiredScale)
        {

            double y = printableArea.Top;
            double x = printableArea.Left;
            double tallestDrawingHeightPerRow = 0;
            double printableHeight = printableArea.Height;
            double printableWidth = printableArea.Width;
            // Gap in page units between neighbouring drawings and between rows.
            double DrawingSpacing = 25;
            var drawingPages = new List<ElevationShopDrawingPage>();
            ElevationShopDrawingPage currentPage = new ElevationShopDrawingPage();

            currentPage.DrawingArea = printableArea;
            int pageNumber = 0;
            foreach (ElevationDrawing drawing in drawingBlocks)
            {
                var block = drawing.Block;

                var blockBounds = block.BoundingBox();
                vdInsert insert = null;

                // Size on the page. For example, a 120 × 80 block at desiredScale 0.1 occupies 120
                // × 0.1 × 100 = 1200 by 800.
                var blockWidthOnPaper = blockBounds.Width * desiredScale * PAPER_UNITS_PER_INCH;
                var blockHeightOnPaper = blockBounds.Height * desiredScale * PAPER_UNITS_PER_INCH;

                // With desiredScale 0 both sizes are 0 and would pass the size test, so the
                // explicit zero check sends such blocks to fit-to-page instead.
                if (DrawingIsTooBigForPintableArea(printableArea, blockWidthOnPaper, blockHeightOnPaper)
                    || desiredScale == 0)
                {
                    // scale drawing to fit entire page,just in case
                    //it's too big, so it can be manually resized later.
                    insert = CreateInsertForSingleDrawingScaledToFit(printableArea, drawing, blockBounds);
                    // This page is added at once with the next counter value, ahead of the partly
                    // filled current page.
                    var page = new ElevationShopDrawingPage(drawing.Elevation, insert, ++pageNumber)
                    {
                        DrawingArea = printableArea
                    };
                    drawingPages.Add(page);
                    continue;
                }

                double scale = desiredScale;

                // wrap around to start of this row if part of drawing does out of bounds to the right
                if (x + blockWidthOnPaper > printableArea.Right)
                {
                    // move row upward from top of current row
                    y -= tallestDrawingHeightPerRow + DrawingSpacing;
                    x = printableArea.Left;
                }

                // Checked after any row wrap, so a block whose new row has no room below starts a
                // fresh page; the finished page gets its number and joins the list only at this
                // point.
                if (y - blockHeightOnPaper < printableArea.Bottom)
                {
                    // printable area has ended
                    // wrap to new page
                    currentPage.SheetNumber = ++pageNumber;
                    drawingPages.Add(currentPage);
                    currentPage = new ElevationShopDrawingPage();
                    currentPage.DrawingArea = printableArea;

                    y = printableArea.Top;
                    x = printableArea.Left;
                    tallestDrawingHeightPerRow = 0;
                }

                // The insertion point is offset by the block's own left and top bounds so that the
                // block's top-left corner lands at (x, y). The x and y scale is scale × 100 and
                // the z scale is 1. For example, bounds left 10 and top 50 at scale 0.1 give an
                // insertion point of (x − 100, y − 500).
                insert = new vdInsert(
                        null,
                        block,
                        new gPoint(x - blockBounds.Left * scale * PAPER_UNITS_PER_INCH, y - blockBounds.Top * scale * PAPER_UNITS_PER_INCH), 0, scale * PAPER_UNITS_PER_INCH, scale * PAPER_UNITS_PER_INCH, 1);

                currentPage.Drawings.Add(new ElevationShopDrawing(drawing.Elevation, insert));

                // Records the tallest block so far, which the next row wrap drops below.
                tallestDrawingHeightPerRow = Math.Max(tallestDrawingHeightPerRow, blockHeightOnPaper);
                x += blockWidthOnPaper + DrawingSpacing;
            }
            // The last page is kept only if it holds drawings, so empty input returns an empty
            // list.
            if (currentPage.Drawings.Count > 0)
            {
                currentPage.SheetNumber = ++pageNumber;
                drawingPages.Add(currentPage);
            }

            return drawingPages;
        }

        /// <summary>
        /// Picks the scale at which the limiting dimension exactly fills printableArea, then places
        /// the block so that its bounding-box midpoint sits on the area's midpoint. For example, a
        /// 200 × 100 drawing in a 1000 × 800 area is limited by width: scale = (1000 / 200) / 100 =
        /// 0.05, a factor of 5, giving 1000 × 500 centred vertically.
        /// </summary>
        private vdInsert CreateInsertForSingleDrawingScaledToFit(Box printableArea, DrawingBlock drawing, Box drawingBounds)
        {
            double scale;
            if (HeightTheIsLimitingFactor(drawingBounds.Width, drawingBounds.Height, printableArea.Width, printableArea.Height))
            {
                scale = (printableArea.Height / drawingBounds.Height) / PAPER_UNITS_PER_INCH;
            }
            else
            {
                scale = (printableArea.Width / drawingBounds.Width) / PAPER_UNITS_PER_INCH;
            }

            var mid = printableArea.MidPoint;

            // Midpoint of the bounds after scaling; subtracting it from the area midpoint centres
            // the block.
            double blockMidPointX = drawingBounds.MidPoint.x * scale * PAPER_UNITS_PER_INCH;
            double blockMidPointY = drawingBounds.MidPoint.y * scale * PAPER_UNITS_PER_INCH;

            var insert = new vdInsert(null, drawing.Block, new gPoint(mid.x - blockMidPointX, mid.y - blockMidPointY), 0, (scale * PAPER_UNITS_PER_INCH), (scale * PAPER_UNITS_PER_INCH), 1);

            return insert;
        }

        /// <summary>
        /// Only strictly larger sizes fail, so a block exactly as wide or as tall as the area fits.
        /// </summary>
        private bool DrawingIsTooBigForPintableArea(Box printableArea, double blockWidthOnPaper, double blockHeightOnPaper)
        {
            return printableArea.Width < blockWidthOnPaper || printableArea.Height < blockHeightOnPaper;
        }

        /// <summary>
        /// When the area has a larger width/height ratio than the drawing, height runs out first. A
        /// drawing ratio of 2 against an area ratio of 1.25 returns false, so width limits. Equal
        /// ratios return false, which gives the same scale either way.
        /// </summary>
        private bool HeightTheIsLimitingFactor(double drawingWidth, double drawingHeight, double printableAreaWidth, double printableAreaHeight)
        {
            var drawingAspectRatio = drawingWidth / drawingHeight;
            var printableAspectRatio = printableAreaWidth / printableAreaHeight;

            return printableAspectRatio > drawingAspectRatio;
        }

        /// <summary>
        /// Collects detail blocks for each elevation's frame, door frames and doors, awaiting each
        /// load in turn so the list keeps that order. Frame detail paths are used as given, while
        /// door frame and door paths are joined to the current elevation frame's DetailsDirectory.
        /// Repeated detail combinations are filtered inside TryToAddDetailDrawingToList.
        /// </summary>
        public async Task<List<DetailDrawing>> CompileDetailDrawings(vdDocument document, IEnumerable<ElevationModel> elevations)
        {
            // Door frame and door descriptions are added before their details load, so each is
            // handled once; the set is shared, so a description seen for one kind is skipped for
            // the others. Frame descriptions are only looked up here.
            var systemsSet = new HashSet<string>();
            // Holds detail keys and loaded block names across every call below for the length of
            // this compile.
            var loadedDetailBlocksSet = new HashSet<string>();

            var detailDrawings = new List<DetailDrawing>();

            foreach (var elevation in elevations)
            {
                var frame = elevation.Frame;

                if (!systemsSet.Contains(frame.Description))
                {
                    // The call order fixes the order of frame details in the list: head, sill,
                    // both horizontals, left and right wall jambs, then vertical.
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.HeadDetailFilePath, frame.HeadDetailLabel, frame.Description);
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.SillDetailFilePath, frame.SillDetailLabel, frame.Description);
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.HorizontalDetailFilePath, frame.HorizontalDetailLabel, frame.Description);
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.Horizontal2DetailFilePath, frame.Horizontal2DetailLabel, frame.Description);
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.LeftWallJambDetailFilePath, frame.LeftWallJambDetailLabel, frame.Description);
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.RightWallJambDetailFilePath, frame.RightWallJambDetailLabel, frame.Description);
                    await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, frame.VerticalDetailFilePath, frame.VerticalDetailLabel, frame.Description);
                }


                foreach (var doorFrame in elevation.DoorFrames.Values)
                {
                    if (!systemsSet.Contains(doorFrame.Description))
                    {
                        systemsSet.Add(doorFrame.Description);

                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, doorFrame.HeadDetailFilePath), doorFrame.HeadDetailLabel, doorFrame.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, doorFrame.LeftJambDetailFilePath), doorFrame.LeftJambDetailLabel, doorFrame.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, doorFrame.RightJambDetailFilePath), doorFrame.RightJambDetailLabel, doorFrame.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, doorFrame.ThresholdDetailFilePath), doorFrame.ThresholdDetailLabel, doorFrame.Description);
                    }
                }

                foreach (var door in elevation.Doors.Values)
                {
                    if (!systemsSet.Contains(door.Description))
                    {
                        systemsSet.Add(door.Description);

                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, door.TopRailDetailFilePath), door.TopRailDetailLabel, door.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, door.BottomRailDetailFilePath), door.BottomRailDetailLabel, door.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, door.MidRailDetailFilePath), door.MidRailDetailLabel, door.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, door.StileDetailFilePath), door.StileDetailLabel, door.Description);
                        await TryToAddDetailDrawingToList(document, loadedDetailBlocksSet, detailDrawings, ResolveDetailPath(frame.DetailsDirectory, door.PairCenterDetailFilePath), door.PairCenterDetailLabel, door.Description);
                    }
                }
            }

            _detailDrawingsCache = detailDrawings;
            return detailDrawings;
        }

        /// <summary>
        /// Joins a detail path to the details directory. A blank path returns empty, which
        /// TryToAddDetailDrawingToList then skips.
        /// </summary>
        private string ResolveDetailPath(string detailsDirectory, string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
                return string.Empty;

            // A single leading backslash before a letter or digit makes the path rooted, and
            // Path.Combine would then drop detailsDirectory, so it is removed: \Doors\head.dwg
            // becomes Doors\head.dwg under the directory. Paths starting with two backslashes do
            // not match and are kept as they are.
            var regex = new Regex(@"^\\[a-zA-Z0-9]");
            if (regex.IsMatch(relativePath))
                relativePath = relativePath.Substring(1);
            return Path.Combine(detailsDirectory, relativePath);
        }

        /// <summary>
        /// Lays out the details held in _detailDrawingsCache, not a passed list, one framing system
        /// at a time in first-seen order, with page numbering restarting at 1 for each system. Rows
        /// fill left to right, and DetailSpacing and the callout size are multiplied by
        /// PAPER_UNITS_PER_INCH.
        /// </summary>
        public List<DetailShopDrawingPage> GenerateDetailShopDrawingPages(
            vdDocument document,
            ShopDrawingSettings settings)
        {
            double scale = settings.DetailScale;

            List<DetailShopDrawingPage> detailDrawingPages = new List<DetailShopDrawingPage>();

            // One printable area, from the document's first layout printer, is shared by every
            // page.
            Box printableArea = document.LayOuts[0].Printer.GetPrintableArea();
            int pageNumber = 1;

            //placed details within the same framing systems first, centered on same drawing page,
            //then add to remaining detail sheets in the order they were grouped
            foreach (var groupOfDetails in _detailDrawingsCache.GroupBy(dd => dd.FramingSystemDescription))
            {
                // Reset for each system, so a detail shared by two systems is drawn on each
                // system's pages.
                var drawnDetails = new HashSet<string>();
                // Rows start 40 units below the top edge, both here and on each new page.
                double y = printableArea.Top - 40;
                double x = printableArea.Left;
                double tallestDrawingHeightInRow = 0;

                pageNumber = 1;

                groupOfDetails.ToList().Sort((dd1, dd2) => dd1.Label.CompareTo(dd2.Label));

                //a drawing may have more than one detail, so need to keep temp lest of drawings in row to
                //move drawing detail down to same y level
                var drawingsInRow = new List<DetailShopDrawing>();

                // The system's first regular page takes number 1, so single-drawing pages for
                // oversized details take 2, 3 and so on. They are listed before it, because this
                // page is added only when full or at the end.
                DetailShopDrawingPage page = new DetailShopDrawingPage
                {
                    SystemDescription = groupOfDetails.Key,
                    HeadingTextHeight = 10,
                    DrawingArea = printableArea,
                    PageNumber = pageNumber++,
                };

                foreach (var detailDrawing in groupOfDetails)
                {
                    string key = detailDrawing.Label + "|" + detailDrawing.FileLocation;
                    if (!drawnDetails.Contains(key))
                    {
                        drawnDetails.Add(key); // avoid double placement of duplicate detail

                        var drawingBounds = detailDrawing.Block.BoundingBox();

                        // Unlike elevation layout, DetailScale is not multiplied by
                        // PAPER_UNITS_PER_INCH here. For example, a 50 × 30 block at scale 4 takes
                        // 200 × 120.
                        double blockWidthOnPaper = drawingBounds.Width * scale;
                        double blockHeightOnPaper = drawingBounds.Height * scale;

                        // Oversized details, or every detail when DetailScale is 0, bypass the
                        // rows and get their own fit-to-page page.
                        if (DrawingIsTooBigForPintableArea(printableArea, blockWidthOnPaper, blockHeightOnPaper) || scale == 0)
                        {
                            //it's too big, so it can be scaled later.
                            vdInsert insert = CreateInsertForSingleDrawingScaledToFit(printableArea, detailDrawing, drawingBounds);

                            var newDoorPage = new DetailShopDrawingPage
                            {
                                SystemDescription = groupOfDetails.Key,
                                HeadingTextHeight = 10,
                                DrawingArea = printableArea,
                                PageNumber = pageNumber++,
                            };

                            newDoorPage.Drawings.Add(new DetailShopDrawing(insert, detailDrawing.Label));
                            newDoorPage.DrawingArea = printableArea;
                            detailDrawingPages.Add(newDoorPage);
                            continue;
                        }

                        // wrap around to start of this row if part of drawing does out of bounds to the right
                        if ((x + blockWidthOnPaper) > printableArea.Right)
                        {
                            // Bottom-aligns the finished row before leaving it, because each
                            // detail was placed by its top edge.
                            MoveDrawingsToBottomOfRow(tallestDrawingHeightInRow, drawingsInRow);

                            // The next row starts below the tallest detail plus DetailSpacing,
                            // with room for the callout when labels are on. For example, tallest
                            // 300, spacing 0.25 and callout diameter 0.5 drop y by 300 + 25 + (0.5
                            // + 0.1) × 100 = 385.
                            y = y 
                                - tallestDrawingHeightInRow 
                                - (settings.DetailSpacing * PAPER_UNITS_PER_INCH);
                            if(settings.GenerateDetailCalloutLabels)
                            {
                                y -= (settings.CalloutDiameter + SpaceBetweenDetailAndCalloutLabel)*PAPER_UNITS_PER_INCH;
                            }

                            x = printableArea.Left;
                            drawingsInRow.Clear();
                            tallestDrawingHeightInRow = 0;
                        }

                        // The row in progress is aligned, then the page is closed and listed.
                        // Placement restarts at the top-left of a new page with the next number.
                        if (y - blockHeightOnPaper < printableArea.Bottom)
                        {
                            MoveDrawingsToBottomOfRow(tallestDrawingHeightInRow, drawingsInRow);

                            // printable area has ended
                            // wrap to new page
                            detailDrawingPages.Add(page);
                            page = new DetailShopDrawingPage
                            {
                                SystemDescription = groupOfDetails.Key,
                                HeadingTextHeight = 10,
                                DrawingArea = printableArea,
                                PageNumber = pageNumber++,
                            };

                            y = printableArea.Top - 40;
                            x = printableArea.Left;
                            drawingsInRow.Clear();
                            tallestDrawingHeightInRow = 0;
                        }

                        // The top-left of the detail's bounds goes to (x, y) at the detail scale.
                        // Height is kept so that MoveDrawingsToBottomOfRow can align the row
                        // later.
                        var detail = new DetailShopDrawing(new vdInsert(null, detailDrawing.Block, new gPoint(x - drawingBounds.Left * scale, y - drawingBounds.Top * scale), 0, scale, scale, 1), detailDrawing.Label);
                        detail.Height = blockHeightOnPaper;
                        page.Drawings.Add(detail);
                        drawingsInRow.Add(detail);

                        tallestDrawingHeightInRow = Math.Max(tallestDrawingHeightInRow, blockHeightOnPaper);
                        x += blockWidthOnPaper + (settings.DetailSpacing * PAPER_UNITS_PER_INCH);
                    }
                }

                // A final page is added only if it holds drawings, and only after its last row is
                // aligned.
                if (page.Drawings.Count > 0)
                {
                    MoveDrawingsToBottomOfRow(tallestDrawingHeightInRow, drawingsInRow);

                    detailDrawingPages.Add(page);
                }
            }
            
            return detailDrawingPages;
        }

        /// <summary>
        /// Shifts each detail down by the gap between the row's tallest height and its own height,
        /// so that all bottoms line up with the tallest one's. For example, tallest 300 and own
        /// height 120 moves a detail down 180. An empty list does nothing.
        /// </summary>
        static private void MoveDrawingsToBottomOfRow(double tallestDetailHeightInRow, List<DetailShopDrawing> drawingsInRow)
        {
            foreach (DetailShopDrawing wbDrawing in drawingsInRow)
            {
                double drawingHeight = wbDrawing.Height;
                gPoint drawingPoint = wbDrawing.Insert.InsertionPoint;
                wbDrawing.Insert.InsertionPoint = new gPoint(drawingPoint.x, drawingPoint.y - (tallestDetailHeightInRow - drawingHeight));
            }
        }

        /// <summary>
        /// Loads at most one system detail per frame description, in the order descriptions first
        /// appear among the elevations.
        /// </summary>
        public async Task<List<DetailDrawing>> CompileSystemDetailDrawings(
            vdDocument doc,
            List<ElevationModel> elevations)
        {
            var loadedDetailBlocksSet = new HashSet<string>();
            var handledFramingSystemDetailsSet = new HashSet<string>();
            var systemDetailDrawings = new List<DetailDrawing>();
            int numberOfFramingSystemsHandled = 0;
            foreach (var elevation in elevations)
            {
                var frame = elevation.Frame;

                if (!handledFramingSystemDetailsSet.Contains(frame.Description))
                {
                    await TryToAddDetailDrawingToList(
                        doc,
                        loadedDetailBlocksSet,
                        systemDetailDrawings,
                        frame.SystemDetailFilePath,
                        frame.SystemDetailLabel,
                        frame.Description);

                    //counting in order for records to resume at the
                    //proper place after a failure in loading a detail.
                    if (systemDetailDrawings.Count == numberOfFramingSystemsHandled + 1)
                    {
                        // Before each call the counter equals the list count, so the test holds
                        // exactly when this call added a drawing. A description whose detail was
                        // not added stays unmarked and is passed on again for a later elevation.
                        // For example, A failing and then B loading leaves count 1 and counter 1,
                        // with only B marked.
                        ++numberOfFramingSystemsHandled;
                        handledFramingSystemDetailsSet.Add(frame.Description);
                    }
                }
            }
            return systemDetailDrawings;
        }

        /// <summary>
        /// Gives each system detail its own page, scaled to fit the first layout's printable area
        /// and centred, in the order of systemDetails.
        /// </summary>
        public List<DetailShopDrawingPage> GenerateSystemDetailShopDrawingPages(vdDocument document, List<DetailDrawing> systemDetails)
        {
            List<DetailShopDrawingPage> systemDetailPages = new List<DetailShopDrawingPage>();
            Box printableArea = document.LayOuts[0].Printer.GetPrintableArea();

            foreach(var systemDetail in systemDetails)
            {
                double y = printableArea.Top;
                double x = printableArea.Left;

                var detailPage = new DetailShopDrawingPage
                {
                    SystemDescription = systemDetail.FramingSystemDescription,
                    HeadingTextHeight = 10,
                    DrawingArea = printableArea,
                };

                var drawingBounds = systemDetail.Block.BoundingBox();

                var insert = CreateInsertForSingleDrawingScaledToFit(printableArea, systemDetail, drawingBounds);
                detailPage.Drawings.Add(new DetailShopDrawing(insert, systemDetail.Label));

                systemDetailPages.Add(detailPage);
            }
            return systemDetailPages;
        }

        /// <summary>
        /// Adds one DetailDrawing when filePath names an existing file and the
        /// description|label|path key is new. A blank or missing path returns before the key is
        /// recorded. A failed load shows a message box and leaves block null, but the key is still
        /// recorded, so that combination is not attempted again in this compile.
        /// </summary>
        private async Task TryToAddDetailDrawingToList(vdDocument document, HashSet<string> loadedDetailBlocksSet, List<DetailDrawing> detailDrawings, string filePath, string detailLabel, string frameDescription)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return;
            }

            var detailKey = frameDescription + "|" + detailLabel + "|" + filePath;
            if (loadedDetailBlocksSet.Contains(detailKey))
            {
                // do not load dupe detail
                return;
            }

            vdBlock block = null;
            // An existing document block, found by its derived name, is reused only when
            // DetailFileCacheIsUpToDate holds; otherwise the file is read again.
            if (!DetailFileCacheIsUpToDate(loadedDetailBlocksSet, filePath))
            {
                try
                {
                    block = await LoadBlockFromFile(filePath, document);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Failed to load detail: " + e.Message);
                }
            }
            else
            {
                // detail cache is up to date, so just use it and skip loading file
                block = document.Blocks.FindName(GetBlockNameFromFilePath(filePath));
            }

            loadedDetailBlocksSet.Add(detailKey);

            if (block != null)
            {
                detailDrawings.Add(new DetailDrawing
                {
                    FramingSystemDescription = frameDescription,
                    Block = block,
                    Label = detailLabel,
                    FileLocation = filePath,
                });

                // The block name is added, while DetailFileCacheIsUpToDate looks up the full file
                // path, so the two match only when a file path equals its own block name.
                loadedDetailBlocksSet.Add(block.Name);
            }
        }

        /// <summary>
        /// True only when the set holds this exact path and the file was last written no later than
        /// the LastReadFromDisk of the first cached drawing with that FileLocation. The &amp;&amp;
        /// stops before the cache lookup when the path is absent from the set.
        /// </summary>
        private bool DetailFileCacheIsUpToDate(HashSet<string> loadedDetailBlocksSet, string filePath)
        {
            return loadedDetailBlocksSet.Contains(filePath)
                && File.GetLastWriteTime(filePath) <=
                (_detailDrawingsCache.FirstOrDefault(d => d.FileLocation == filePath)).LastReadFromDisk;
        }

        /// <summary>
        /// The block name is the path without its extension, with each character other than
        /// letters, digits, underscore and hyphen turned into an underscore: C:\Details\Head 1.dwg
        /// gives C__Details_Head_1. A null directory from GetDirectoryName is replaced by an empty
        /// string.
        /// </summary>
        private string GetBlockNameFromFilePath(string filePath)
        {
            var pathWithoutExtension = Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty, Path.GetFileNameWithoutExtension(filePath));
            return Regex.Replace(pathWithoutExtension, @"[^A-Za-z0-9_\-]", "_");
        }

        /// <summary>
        /// Opens the file in a temporary vdDocumentComponent, choosing the reader by extension
        /// regardless of case, and copies the contents into doc as a named block. DWG and DXF
        /// reading run on the thread pool through Task.Run. A false result from either reader, or
        /// any other extension, throws, and TryToAddDetailDrawingToList reports the error.
        /// </summary>
        private async Task<vdBlock> LoadBlockFromFile(string filePath, vdDocument doc)
        {
            using (vdDocumentComponent component = new vdDocumentComponent())
            {
                vdDocument detailDoc = component.Document;
                // The temporary document is cleared and given its open flags before reading so
                // that they apply when the file is loaded.
                detailDoc.ClearAll();
                detailDoc.Openflags |= vdDocument.OpenFlagsEnum.FlagVectorDrawObjectsClipBoundary;
                detailDoc.Openflags |= vdDocument.OpenFlagsEnum.FlagGenerateRegenParameter;

                bool fileLoadedSuccessfully = false;
                string extension = Path.GetExtension(filePath);

                if (string.Equals(extension, ".dwg", StringComparison.OrdinalIgnoreCase))
                {
                    fileLoadedSuccessfully = await Task.Run(() => ConversionUtilities.OpenDwg(component.Document, filePath));
                    if (!fileLoadedSuccessfully)
                    {
                        throw new Exception("Failed to load dwg file at '" + filePath + "'");
                    }
                }
                else if (string.Equals(extension, ".dxf", StringComparison.OrdinalIgnoreCase))
                {
                    fileLoadedSuccessfully = await Task.Run(() => new vdDXFopen().LoadDXF(component.Document, filePath));
                    if (!fileLoadedSuccessfully)
                    {
                        throw new Exception("Failed to load dxf file at '" + filePath + "'");
                    }
                }
                else
                {
                    throw new Exception("Detail file is an unsupported file type '" + filePath + "'");
                }
                
                // The copy into doc happens inside the using block, before the temporary component
                // is disposed.
                if (fileLoadedSuccessfully)
                {
                    // The block name is built from the whole path without extension, so files with
                    // the same name in different folders map to different block names.
                    return doc.Blocks.AddFromDocument(GetBlockNameFromFilePath(filePath), component.Document, true);
                }
            }

            return null;
        }
    }
}
