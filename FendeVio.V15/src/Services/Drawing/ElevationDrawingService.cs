/*
 * Draws an elevation into a VectorDraw document. It clears the model and draws the assembly cuts
 * as outlines, arcs or hatched glass, chosen by part type. It then adds face covers, door handles
 * and swing arrows, panel numbers, caulk-joint hatching, top, right and left dimensions, a
 * caption, glass labels, sizes and types, and detail callout bubbles. DrawElevation fixes that
 * order and stores the DrawingSettings that the later steps read. Entities go onto layers looked
 * up by name, so CreateLayers must have prepared the document first. Dimension placement shares
 * position counters that are reset for each drawing and advanced as each row or column is placed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using VectorDraw.Geometry;
using VectorDraw.Geometry.LUnits;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using FendeVio.Entities;
using FendeVio.Entities.Metadata;

namespace FendeVio.Services.Drawing
{
    /// <summary>
    /// The fixed Guid and ComVisible expose the class to COM. ClassInterfaceType.None means COM
    /// clients reach it only through the interfaces it implements, such as
    /// IElevationDrawingService, not through a generated class interface.
    /// </summary>
    [Guid("be1f87eb-f35e-413f-acc7-9b81a6c10747")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ElevationDrawingService : IElevationDrawingService
    {
        /// <summary>
        /// DrawElevation assigns this on each call. The public methods DrawElevationDescription,
        /// UpdateGlassHatches, DrawGlassInformation and DrawDetailCallouts also read it. A caller
        /// using any of them on its own must set this property first, because reading members of a
        /// null settings object throws.
        /// </summary>
        public DrawingSettings DrawingSettings { get; set; }

        /// <summary>
        /// Name of the one dimension style that SetDimensionStyles creates or updates. The top,
        /// right and left dimension drawers make it active by looking it up under this name, so the
        /// name only needs changing here.
        /// </summary>
        const string DIMENSION_STYLE_NAME = "CALVOBEX-Standard";

        private const double DimensionLineHeight = .7;
        private const double ElevationDimensionGap = 2;
        private const double cStepVal = 0.6;
        /// <summary>
        /// Shared text height of 3.0 drawing units. It is used for the STANDARD text style, the
        /// caption, glass labels and types, dimension text and dimension arrow size, so changing it
        /// rescales all of those together.
        /// </summary>
        private const double g_pTxtDraw = 03.000;
        /// <summary>
        /// Attribute tag used both when the callout blocks are defined and when InsertDetailCallout
        /// fills in the label. Both sides must use this same constant or the label is not found.
        /// </summary>
        private const string CalloutTagString = "DETAILLABEL";
        /// <summary>
        /// Lower bound for the caption's text box width, so a narrow elevation still wraps its
        /// caption at no less than 100 units.
        /// </summary>
        private const int DEFAULT_MIN_WIDTH_FOR_DESCRIPTION = 100;
        /// <summary>
        /// Caulk-joint hatches are drawn on the layer named by this constant, and CreateLayers
        /// creates that layer under the same name. Its value is "LayerWindows", not a
        /// caulk-specific name.
        /// </summary>
        private const string LAYER_CAULK_JOINTS = "LayerWindows";
        /// <summary>
        /// Formats glass sizes as fractional text in AddGlassSizeTextToOpening.
        /// </summary>
        private Fract Fract;
        
        /// <summary>
        /// Scale factors applied to dimension line offsets. They start at 1 and nothing in this
        /// class changes them, so offsets are used as given.
        /// </summary>
        private double DimensionScaleX = 1;
        private double DimensionScaleY = 1;
        /// <summary>
        /// Offsets for dimension lines, measured outward from the elevation. The first line sits
        /// InitialDimensionStep away and each further line DimensionStepSpacing beyond the last,
        /// for example 12, then 20, 28 and so on.
        /// </summary>
        private double DimensionStepSpacing = 8;
        private double InitialDimensionStep = 12;
        /// <summary>
        /// Common bulkhead height of all non-door panels, or 0 when they differ. It is set at the
        /// start of DrawDimensions and read afterwards by the left and right dimension code, so it
        /// is only current after that call.
        /// </summary>
        private double allPanelBulkheadHeight;
        /// <summary>
        /// Math helper used by the caulk-joint code to scale thicknesses by slope.
        /// </summary>
        private CalvobexMath math;
        /// <summary>
        /// Running distances from the elevation to the next free dimension line on each side.
        /// DrawElevation resets them, and the side drawers reset and advance them.
        /// TopDimensionYPosition carries the count of daylight rows on into the frame width row.
        /// </summary>
        private double TopDimensionYPosition;
        private double RightDimensionXPosition;
        private double BottomDimensionYPosition;
        private double LeftDimensionXPosition;


        /// <summary>
        /// Creates the fraction formatter and the math helper once. Both are reused for every
        /// drawing made by this instance.
        /// </summary>
        public ElevationDrawingService()
        {
            Fract = new Fract();
            math = new CalvobexMath();
        }

        /// <summary>
        /// Adds an axis-aligned rectangle to the model on whatever layer is active at that moment,
        /// so callers must choose the layer first.
        /// </summary>
        void DrawPolyLine(vdDocument document, 
            double topLeftX, double topLeftY, double lengthX, double lengthY)
        {
            var polyline = CreateRectangle( document, topLeftX, topLeftY, lengthX, lengthY);
            document.Model.Entities.Add(polyline);
        }

        /// <summary>
        /// Builds a closed four-corner outline hanging down from its top-left corner, since y
        /// decreases downward. For example (10, 50, 4, 7) gives (10,50), (14,50), (14,43), (10,43).
        /// The outline is returned without being added to the document.
        /// </summary>
        vdPolyline CreateRectangle(vdDocument document, double topLeftX, double topLeftY, double lengthX, double lengthY)
        {
            var point = new gPoints();
            point.Add(new gPoint(topLeftX + 0, topLeftY + 0));
            point.Add(new gPoint(topLeftX + lengthX, topLeftY + 0));
            point.Add(new gPoint(topLeftX + lengthX, topLeftY - lengthY));
            point.Add(new gPoint(topLeftX + 0, topLeftY - lengthY));
            point.makeClosed();
            var polyLine = new vdPolyline(document, point);
            return polyLine;
        }

        /// <summary>
        /// Writes the elevation's caption below the drawing. The text is either the user's format
        /// with its tokens filled in, or the text built from the Show flags. It is centred on the
        /// midpoint of everything already in the model, so this call belongs after the geometry and
        /// the dimensions.
        /// </summary>
        public void DrawElevationDescription(vdDocument doc, Elevation elevation)
        {
            string elevationDescription;
            if (DrawingSettings.UseCustomElevationDescriptionFormat &&
                !string.IsNullOrWhiteSpace(DrawingSettings.ElevationDescriptionFormat))
            {
                // MText uses \P as its paragraph break, so each CRLF pair in the user format
                // becomes a new line. A lone LF is left as it is.
                elevationDescription = DrawingSettings.ElevationDescriptionFormat.Replace("\r\n", "\\P");

                // Each token is matched without regard to case, so {jobname} works too, and every
                // occurrence is replaced. Braces holding any other name stay in the text
                // untouched.
                elevationDescription = new Regex("{JobName}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.Job.Name);
                elevationDescription = new Regex("{ElevationName}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.Name);
                elevationDescription = new Regex("{Code}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.Code);
                elevationDescription = new Regex("{FramingSystem}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.Frame.Description);
                elevationDescription = new Regex("{Finish}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.FinishColor);
                elevationDescription = new Regex("{SortNumber}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.SortIndex.ToString());
                elevationDescription = new Regex("{Quantity}", RegexOptions.IgnoreCase).Replace(elevationDescription, elevation.Quantity.ToString());
                // The date uses the current culture's short date pattern at the moment of drawing.
                elevationDescription = new Regex("{CurrentDate}", RegexOptions.IgnoreCase).Replace(elevationDescription, DateTime.Now.ToString("d"));
            }
            else
            {
                elevationDescription = CreateDescription(elevation);
            }

            // When every Show flag is off, or the format yields only blanks, nothing is drawn and
            // the active layer is left unchanged.
            if (string.IsNullOrWhiteSpace(elevationDescription))
            {
                return;
            }

            doc.ActiveLayer = doc.Layers.FindName("LayerElevName");

            // The box covers every model entity present now, including the dimensions when called
            // from DrawElevation. The caption's centre and width therefore follow whatever has
            // been drawn so far.
            var boundingBox =  doc.Model.Entities.GetBoundingBox(false, false);
            var midPoint = boundingBox.MidPoint;

            // Placed at the fixed height y = -17, below the panel numbers at y = -9, using the
            // standard text height.
            var description = new vdMText(doc, elevationDescription, new gPoint(midPoint.x, -17), g_pTxtDraw);
            // The text wraps at the wider of 100 units and the model width. An 80-wide drawing
            // gets a 100-wide box; a 250-wide drawing gets a 250-wide box.
            description.BoxWidth = Math.Max(DEFAULT_MIN_WIDTH_FOR_DESCRIPTION, boundingBox.Width);            
            description.HorJustify = VdConstHorJust.vdhjCenter;            
            doc.Model.Entities.AddItem(description);
        }

        /// <summary>
        /// Builds the default caption from the chosen names joined by " - ", an optional quantity
        /// suffix, then optional Frame and date paragraphs. For example, job "J1", code "A", sort
        /// index 7, name "Lobby" and quantity 2, with frame and finish shown, gives "J1 - A - 007 -
        /// Lobby (2 Thus)\PFrame: (finish) frame description".
        /// </summary>
        string CreateDescription(Elevation elevation)
        {
            StringBuilder sb = new StringBuilder();
            
            List<string> names = new List<string>();
            if (DrawingSettings.ShowJobName)
            {
                names.Add(elevation.Job.Name.Trim());
            }
            if (DrawingSettings.ShowElevationCode)
            {
                names.Add(elevation.Code);
            }
            if (DrawingSettings.ShowSortNumber)
            {
                // D3 pads to at least three digits: 7 becomes "007", while 1234 stays "1234".
                names.Add(elevation.SortIndex.ToString("D3"));
            }
            if (DrawingSettings.ShowElevationName)
            {
                names.Add(elevation.Name);
            }

            if (names.Count > 0)
            {
                sb.Append(string.Join(" - ", names));
            }

            if (DrawingSettings.ShowElevationQuantity)
            {
                // The quantity is appended even when no names were added, in which case the text
                // starts with a space.
                sb.Append(string.Format(" ({0} Thus)", elevation.Quantity));
            }
            
            if (DrawingSettings.ShowFramingSystem)
            {
                sb.Append("\\P");
                sb.Append("Frame: ");

                // The finish is only written inside the Frame paragraph, so ShowFinish without
                // ShowFramingSystem adds nothing.
                if (DrawingSettings.ShowFinish)
                {
                    sb.Append("(");
                    sb.Append(elevation.FinishColor);
                    sb.Append(") ");
                }

                sb.Append(elevation.Frame.Description);
            }

            if (DrawingSettings.ShowCurrentDate)
            {
                sb.Append("\\P");
                sb.Append(DateTime.Now.ToString("d"));
            }
            return sb.ToString();
        }
        

        /// <summary>
        /// Redraws an elevation from scratch. It stores the settings, resets the dimension counters
        /// and registers the DOTTED line type that the swing arrows use. It then empties the model
        /// and draws the cuts in three passes: glass, framing, then alternates. The overlays follow
        /// in a fixed order. The caption must come after the dimensions, because it measures the
        /// model's bounding box.
        /// </summary>
        public void DrawElevation(Elevation elevation, vdDocument document, DrawingSettings settings)
        {
            DrawingSettings = settings;

            // Resetting here makes repeated calls on the same instance start their dimension rows
            // at the same offsets.
            TopDimensionYPosition = InitialDimensionStep;
            RightDimensionXPosition = InitialDimensionStep;
            BottomDimensionYPosition = InitialDimensionStep;
            LeftDimensionXPosition = InitialDimensionStep;

            var calvobexMath = new CalvobexMath();

            // The pattern is a dot (segment length 0) followed by a gap of 1.25. The swing-arrow
            // methods look this line type up by its name.
            var dottedLineType = new vdLineType();
            dottedLineType.Name = "DOTTED";
            dottedLineType.Comment = "Dotted . .";
            dottedLineType.Segments.AddItem(new LineTypeSegment(0));
            dottedLineType.Segments.AddItem(new LineTypeSegment(-1.25));
            dottedLineType.Segments.UpdateLength();
            document.LineTypes.AddItem(dottedLineType);

            var metadata = elevation.Metadata;

            var model = document.Model;
            // Everything previously in model space is removed, so nothing from an earlier drawing
            // remains.
            model.Entities.RemoveAll();

            var excludedCuts = new List<AssemblyCut>();

            // Cuts with Visibility 1 are drawn on LayerExclude, which CreateLayers gives a dashed
            // line type. Cuts with Visibility 0 are skipped inside DrawCuts, and any other value
            // draws normally.
            foreach (var item in elevation.AssemblyCuts)
            {
                if (item.Visibility == 1)
                {
                    excludedCuts.Add(item);
                }
            }

            // The match is case-sensitive on lowercase "glass", so "panel glass" and "arch glass"
            // count but "Glastop Horz" does not. These queries are lazy and are evaluated again
            // each time they are enumerated.
            IEnumerable<AssemblyCut> glassInfill =
                elevation.AssemblyCuts.OfType<AssemblyCut>().Where(c => c.PartType.Contains("glass"));

            // Lites are keyed by label for the hatch lookup. Two lites with the same label make
            // ToDictionary throw.
            var litesByLabel = elevation.Lites.ToDictionary(l => l.Label);

            // Framing excludes glass and alternate cuts. Alternates get their own later pass, so
            // they land over the regular framing.
            IEnumerable<AssemblyCut> framingCuts =
                elevation.AssemblyCuts.OfType<AssemblyCut>().Where(c => !c.PartType.Contains("glass") && !c.IsAlternate);

            IEnumerable<AssemblyCut> alternateFramingCuts =
                elevation.AssemblyCuts.OfType<AssemblyCut>().Where(c => c.IsAlternate);

            //PartTypes are in later draw over top of previous
            foreach (var item in glassInfill)
            {
                // Only the glass pass receives the lite lookup. DrawCuts reads it only for shapes
                // placed on LayerGlass and for arch glass.
                DrawCuts(elevation, document, metadata, model, calvobexMath, excludedCuts, item, litesByLabel);
            }

            foreach (var item in framingCuts)
            {
                DrawCuts(elevation, document, metadata, model, calvobexMath, excludedCuts, item);
            }

            foreach (var item in alternateFramingCuts)
            {
                DrawCuts(elevation, document, metadata, model, calvobexMath, excludedCuts, item);
            }
            
            // Covers are matched by exact part type. DrawCuts has no branch for these types, so
            // this is the only place they are drawn.
            DrawHorizontalCovers(document, elevation, 
                framingCuts.Where(c => 
                    c.PartType == "SillCover" || 
                    c.PartType == "HeadCover" ||
                    c.PartType == "HorizCover"));
            
            // Door overlays come from the door and door-frame data rather than from cuts, and are
            // placed relative to each door panel's X.
            DrawDoorHandlesAndSwingLines(document, elevation);

            DrawPanelNumbers(document, elevation);
            DrawCaulkJoint(document, elevation);
            // Must run before DrawElevationDescription, whose centring and width depend on how far
            // the dimensions added here reach.
            DrawDimensions(document, elevation);
            DrawElevationDescription(document, elevation);
            // Clears any old glass text before redrawing it, so this call also works on its own
            // after lite data changes.
            DrawGlassInformation(document, elevation);
            DrawDetailCallouts(document, elevation);

            document.ActiveLayer = document.Layers.FindName("LayerMetal");

        }
        
        /// <summary>
        /// Hatches the caulk joints around the frame: the bottom strip via Foo, a sloped
        /// quadrilateral beside each outer jamb, and the top strip via Foo2. Each side is drawn
        /// only when its width in the framing system is above zero. All shapes land on the
        /// caulk-joint layer.
        /// </summary>
        void DrawCaulkJoint(vdDocument document, Elevation elevation)
        {
            document.ActiveLayer = document.Layers.FindName(LAYER_CAULK_JOINTS);

            VerticalList verticals = elevation.Metadata.Verticals;
            var frame = elevation.Frame;
            var rightCaulkJoint = frame.RightCaulkJoint;
            var leftCaulkJoint = frame.LeftCaulkJoint;
            var topCaulkJoint = frame.TopCaulkJoint;
            if (frame.BottomCaulkJoint > 0)
            {
              Foo(document, elevation);
            }
            
            if (leftCaulkJoint > 0)
            {
                var leftJamb = verticals[0];
                // The outer corner of the left quad's top edge is lowered by slope times the joint
                // width, so the edge follows the jamb's slope. Both corners are then raised by the
                // top joint's slice height. With TopLeftY 100, slope 0.5, width 1 and slice h, the
                // outer corner is at 99.5 + h and the inner one at 100 + h.
                var pointYatTopLeftJamb = leftJamb.TopLeftY - (leftJamb.Slope * leftCaulkJoint) + VerticalSliceHeight(leftJamb.Slope, topCaulkJoint);
                var pointYatTopMiterForRightHandSideOfJamb = (leftJamb.Slope * leftCaulkJoint) + pointYatTopLeftJamb;
                var caulkJointLeftPoint = leftJamb.X - leftCaulkJoint;
                var caulkJointRightPoint = leftJamb.X;

                AddCaulkJointGeometry(document, new gPoints
                {
                    new gPoint(caulkJointLeftPoint, pointYatTopLeftJamb),
                    new gPoint(caulkJointRightPoint, pointYatTopMiterForRightHandSideOfJamb),
                    new gPoint(caulkJointRightPoint, leftJamb.Y),
                    new gPoint(caulkJointLeftPoint, leftJamb.Y)
                });
            }

            if (rightCaulkJoint > 0)
            {
                // The right quad starts at the outer face of the last vertical (X plus Profile)
                // and extends rightCaulkJoint further. It runs from the jamb's bottom Y up to its
                // sloped top, raised by the top joint's slice height.
                var rightJamb = verticals[verticals.Count - 1];
                var pointYAtTopLeftJamb = rightJamb.TopRightY + VerticalSliceHeight(rightJamb.Slope, topCaulkJoint);
                var pointYatTopMiterForRightHandSideOfJamb = rightJamb.TopRightY + (rightJamb.Slope * rightCaulkJoint) + VerticalSliceHeight(rightJamb.Slope, topCaulkJoint);
                var caulkJointLeftPoint = rightJamb.X + rightJamb.Profile;
                var caulkJointRightPoint = caulkJointLeftPoint + rightCaulkJoint;

                AddCaulkJointGeometry(document, new gPoints
                {
                    new gPoint(caulkJointLeftPoint, pointYAtTopLeftJamb),
                    new gPoint(caulkJointRightPoint, pointYatTopMiterForRightHandSideOfJamb),
                    new gPoint(caulkJointRightPoint, rightJamb.Y),
                    new gPoint(caulkJointLeftPoint, rightJamb.Y)
                });
            }

            if (topCaulkJoint > 0)
            {
                Foo2(document, elevation);
            }
        }

        /// <summary>
        /// Builds the bottom caulk strip by walking the frame left to right, with panel i-1 lying
        /// between verticals i-1 and i. It keeps one run (leftX to rightX at bottom level topY)
        /// while members share a bottom Y. When the level changes, it hatches a strip of
        /// caulkJointHeight under the finished run, plus a vertical filler covering the step
        /// between the two levels. Panels must have at least Verticals.Count - 1 entries.
        /// </summary>
        private void Foo(vdDocument document, Elevation elevation)
        {
            double leftX = 0;
            double rightX = 0;
            double topY = 0;
            VerticalList verticals = elevation.Metadata.Verticals;
            PanelList panels = elevation.Metadata.Panels;
            var frame = elevation.Frame;
            var caulkJointHeight = frame.BottomCaulkJoint;
            var caulkJointWidthRight = frame.RightCaulkJoint;
            var caulkJointWidthLeft = frame.LeftCaulkJoint;
            for (int i = 1; i < verticals.Count; i++)
            {
                var panel = panels[i - 1];

                // The first run starts left of the left jamb by the left joint width and takes the
                // first panel's bottom Y.
                if (i == 1)
                {
                    topY = panel.Y;
                    leftX = verticals[0].X - caulkJointWidthLeft;
                    rightX = panel.X + panel.Width;
                }
                else if (panel.Y != topY && leftX != rightX)
                {
                    //end adding caulk to current caulk region
                    if (topY != 0)
                    {
                        // A run resting at y = 0 gets no strip; only raised runs get caulk beneath
                        // them.
                        AddCaulkJointRectangle(document, leftX, rightX, topY, caulkJointHeight);
                    }
                    //start of new caulk region

                    double topOfAddedCaulkJoint = Math.Max(topY, panel.Y) - caulkJointHeight;
                    // The filler spans the step between the two levels, each lowered by the joint
                    // height and clamped at 0. With levels 10 and 4 and a height of 1, the filler
                    // runs from 9 down to 3. It is 6 units tall and one right-joint width wide, at
                    // the panel's left edge.
                    double bottomOfAddedCaulkJoint = Math.Max(Math.Min(topY, panel.Y) - caulkJointHeight, 0);

                    if (topOfAddedCaulkJoint - bottomOfAddedCaulkJoint > 0)
                    {
                        AddCaulkJointRectangle(document, panel.X, panel.X + caulkJointWidthRight, topOfAddedCaulkJoint, topOfAddedCaulkJoint - bottomOfAddedCaulkJoint);
                    }
                    leftX = panel.X;
                    rightX = panel.X + panel.Width;
                    topY = panel.Y;

                }
                else
                {
                    // Both ends at 0 marks a run that has not started yet, so this panel begins
                    // it.
                    if (leftX == 0 && rightX == 0)
                    {
                        leftX = panel.X;
                        topY = panel.Y;
                    }
                    rightX = panel.X + panel.Width;
                }


                // The vertical after each panel is checked the same way, so a mullion or jamb
                // whose bottom differs from the run also breaks it.
                var currVert = verticals[i];
                if (currVert.Y != topY && leftX != rightX)
                {
                    //end adding caulk to current caulk region
                    if (topY != 0)
                    {
                        AddCaulkJointRectangle(document, leftX, rightX, topY, caulkJointHeight);
                    }
                    //start of new caulk region
                    double widthDueToProfile = 0;

                    // When the run is higher than this vertical, the filler uses the left joint
                    // width; otherwise it uses the right one. Either way the filler ends at the
                    // vertical's X.
                    if (topY > currVert.Y)
                    {
                        widthDueToProfile = caulkJointWidthLeft;
                    }
                    else
                    {
                        widthDueToProfile = caulkJointWidthRight;
                    }

                    double topOfAddedCaulkJoint = Math.Max(topY, currVert.Y) - caulkJointHeight;
                    double bottomOfAddedCaulkJoint = Math.Max(Math.Min(topY, currVert.Y) - caulkJointHeight, 0);

                    if (topOfAddedCaulkJoint - bottomOfAddedCaulkJoint > 0)
                    {
                        AddCaulkJointRectangle(document, currVert.X - widthDueToProfile, currVert.X, topOfAddedCaulkJoint, topOfAddedCaulkJoint - bottomOfAddedCaulkJoint);
                    }

                    leftX = currVert.X;
                    rightX = currVert.X + currVert.Profile;
                    topY = currVert.Y;
                }
                else
                {
                    rightX = currVert.X + currVert.Profile;
                }
            }

            // The last run is widened by the right joint width so it meets the right-side caulk
            // quad.
            if (leftX != rightX && topY != 0)
            {
                AddCaulkJointRectangle(document, leftX, rightX + caulkJointWidthRight, topY, caulkJointHeight);
            }
        }

        /// <summary>
        /// Builds the top caulk strip as a chain of quadrilaterals that follow the frame's top
        /// edge. A quad stays open, with its left edge stored, while its right end advances across
        /// each panel and vertical. It is closed and a new quad begun where the top height steps or
        /// the slope changes; steps also get a vertical rectangle. The last quad is closed after
        /// the loop.
        /// </summary>
        private void Foo2(vdDocument document, Elevation elevation)
        {
            VerticalList verticals = elevation.Metadata.Verticals;
            PanelList panels = elevation.Metadata.Panels;
            var frame = elevation.Frame;
            var caulkJointHeight = frame.TopCaulkJoint;
            var caulkJointWidthRight = frame.RightCaulkJoint;
            var caulkJointWidthLeft = frame.LeftCaulkJoint;

            var initialVert = verticals[0];
            // The first quad's left edge sits on the left jamb and runs from its top up by the top
            // joint's slice height.
            gPoint topLeftPoint = new gPoint(initialVert.X, initialVert.TopLeftY + math.Hipo(initialVert.Slope) * caulkJointHeight);
            gPoint bottomLeftPoint = new gPoint(initialVert.X, initialVert.TopLeftY);

            gPoint topRightPoint = new gPoint();
            gPoint bottomRightPoint;
            for (int i = 1; i < verticals.Count; i++)
            {
                var prevVert = verticals[i - 1];
                var panel = panels[i - 1];

                // Heights within 0.0078125 of each other count as level, so tiny rounding
                // differences do not split the strip.
                if (Math.Abs(prevVert.TopRightY - panel.TopLeftY) > 0.0078125)
                {
                    //right side of caulk joint
                    AddCaulkJointRectangle(document, panel.X, panel.X + caulkJointWidthRight, prevVert.TopRightY + caulkJointHeight, prevVert.TopRightY - panel.TopLeftY);

                    //right side slice
                    bottomRightPoint = new gPoint(topRightPoint.x, topRightPoint.y + VerticalSliceHeight(prevVert.Slope, caulkJointHeight));

                    // The points run upper-left, lower-left, along the frame top to the right,
                    // then back up. Despite the names, topRightPoint lies on the frame top and
                    // bottomRightPoint is the corner raised by the slice height.
                    AddCaulkJointGeometry(document, new gPoints
                    {
                        topLeftPoint,
                        bottomLeftPoint,
                        topRightPoint,
                        bottomRightPoint
                    });
                    // The new quad opens at the panel's left edge, on its top and raised by the
                    // slice height for the panel's slope.
                    topLeftPoint = new gPoint(panel.X, panel.TopLeftY + VerticalSliceHeight(panel.Slope, caulkJointHeight));
                    bottomLeftPoint = new gPoint(panel.X, panel.TopLeftY);


                }
                else if (prevVert.Slope != panel.Slope)
                {
                    //there was a change in slope, slice to account for it
                    //slice extends to the left of the previous elevation vertical jamb point
                    bottomRightPoint = new gPoint(topRightPoint.x, topRightPoint.y + VerticalSliceHeight(prevVert.Slope, caulkJointHeight));

                    AddCaulkJointGeometry(document, new gPoints
                    {
                        topLeftPoint,
                        bottomLeftPoint,
                        topRightPoint,
                        bottomRightPoint
                    });
                    topLeftPoint = new gPoint(panel.X, panel.TopLeftY + VerticalSliceHeight(panel.Slope, caulkJointHeight));
                    bottomLeftPoint = new gPoint(panel.X, panel.TopLeftY);
                }

                // Before the following vertical is checked, the open quad's lower right corner
                // moves to the panel's top right.
                topRightPoint = new gPoint(panel.X + panel.Width, panel.TopRightY);

                var vert = verticals[i];
                // Unlike the panel check, this comparison is exact, so any difference at all
                // closes the quad here.
                if (vert.TopLeftY != topRightPoint.y)
                {
                    //left side of caulk joint
                    AddCaulkJointRectangle(document, vert.X, vert.X - caulkJointWidthLeft, vert.TopLeftY + caulkJointHeight, vert.TopLeftY - panel.TopRightY);

                    //left side slice
                    bottomRightPoint = new gPoint(topRightPoint.x, topRightPoint.y + VerticalSliceHeight(panel.Slope, caulkJointHeight));

                    AddCaulkJointGeometry(document, new gPoints
                    {
                        topLeftPoint,
                        bottomLeftPoint,
                        topRightPoint,
                        bottomRightPoint
                    });
                    topLeftPoint = new gPoint(vert.X, vert.TopLeftY + VerticalSliceHeight(panel.Slope, caulkJointHeight));
                    bottomLeftPoint = new gPoint(vert.X, vert.TopLeftY);
                }
                else if (vert.Slope != panel.Slope)
                {
                    //there was a change in slope, slice to account for it
                    //slice extends to the left of the previous elevation vertical jamb point
                    bottomRightPoint = new gPoint(topRightPoint.x, topRightPoint.y + VerticalSliceHeight(panel.Slope, caulkJointHeight));

                    AddCaulkJointGeometry(document, new gPoints
                    {
                        topLeftPoint,
                        bottomLeftPoint,
                        topRightPoint,
                        bottomRightPoint
                    });
                    topLeftPoint = new gPoint(vert.X, vert.TopLeftY + VerticalSliceHeight(panel.Slope, caulkJointHeight));
                    bottomLeftPoint = new gPoint(vert.X, vert.TopLeftY);
                }

                // After the vertical, the lower right corner moves across its profile to its top
                // right.
                topRightPoint = new gPoint(vert.X + vert.Profile, vert.TopRightY);
            }

            // The last quad is closed using the last vertical's slope for its raised right corner.
            var lastVert = verticals[verticals.Count - 1];
            double heightDueToSlope = VerticalSliceHeight(lastVert.Slope, caulkJointHeight);
            bottomRightPoint = new gPoint(topRightPoint.x, topRightPoint.y + heightDueToSlope);

            AddCaulkJointGeometry(document, new gPoints
            {
                topLeftPoint,
                bottomLeftPoint,
                topRightPoint,
                bottomRightPoint
            });
        }

        /// <summary>
        /// Returns the vertical extent of a sloped strip of the given thickness, by scaling the
        /// thickness by math.Hipo of the slope. Both caulk methods use it, so strip heights agree
        /// where they meet.
        /// </summary>
        private double VerticalSliceHeight(double slope, double thickness)
        {
            return math.Hipo(slope) * thickness;
        }

        /// <summary>
        /// Turns left and right edges into a width and draws a cross-hatched rectangle hanging down
        /// from topLeftY by height.
        /// </summary>
        private void AddCaulkJointRectangle(vdDocument document, double leftX, double rightX, double topLeftY, double height)
        {
            var rectangle = CreateRectangle(document, leftX, topLeftY, rightX - leftX, height);
            rectangle.HatchProperties = new vdHatchProperties { FillMode = VdConstFill.vdFillModeHatchDiagCross };
            document.Model.Entities.Add(rectangle);
        }

        /// <summary>
        /// Closes the caller's point list in place and adds it as a cross-hatched polyline,
        /// matching the rectangles' hatch.
        /// </summary>
        private void AddCaulkJointGeometry(vdDocument document, gPoints points)
        {
            points.makeClosed();
            var path = new vdPolyline(document, points);
            path.HatchProperties = new vdHatchProperties { FillMode = VdConstFill.vdFillModeHatchDiagCross };
            document.Model.Entities.Add(path);
        }

        /// <summary>
        /// Prepares a document for drawing. It always resets the STANDARD text style, but creates
        /// the DASHED3 line type, the 19 named layers and the snap modes only when the document has
        /// 14 layers or fewer. The check looks only at the count, so any document with more than 14
        /// layers is treated as already set up. Later layer lookups rely on the names below
        /// existing.
        /// </summary>
        public void CreateLayers(vdDocument document)
        {
            vdTextstyle standardStyle = document.TextStyles.FindName("STANDARD");
            // Done before the early return, so documents that already have their layers still get
            // this font and height.
            standardStyle.Height = g_pTxtDraw;
            standardStyle.FontFile = "Arial";

            if (document.Layers.Count > 14) return; // layers are already set

            var solidLineType = document.LineTypes.FindName("SOLID");

            var dashedLineType = new vdLineType(document, "DASHED3");
            // A dash of 3 and a gap of 2 units; LayerExclude uses it for excluded cuts.
            dashedLineType.Segments = new LineTypeSegments(new double[] { 3, -2 });
            document.LineTypes.Add(dashedLineType);

            // The colour numbers passed here are one higher than the index stored, because
            // AddLayer subtracts one.
            AddLayer(document, "LayerMetal", 7, solidLineType);
            AddLayer(document, "LayerGlass", 5, solidLineType);
            AddLayer(document, "LayerDoors", 6, solidLineType);
            AddLayer(document, "LayerArches", 7, solidLineType);
            AddLayer(document, LAYER_CAULK_JOINTS, 7, solidLineType);
            AddLayer(document, "LayerStops", 6, solidLineType);
            AddLayer(document, "LayerExclude", 7, dashedLineType);
            AddLayer(document, "LayerDimsLft", 1, solidLineType);
            AddLayer(document, "LayerDimsRgt", 1, solidLineType);
            AddLayer(document, "LayerDimsTop", 1, solidLineType);
            AddLayer(document, "LayerDimsBot", 1, solidLineType);
            AddLayer(document, "LayerNumbers", 7, solidLineType);
            AddLayer(document, "LayerDetails", 7, solidLineType);
            AddLayer(document, "LayerLabels", 7, solidLineType);
            AddLayer(document, "LayerBubbles", 4, solidLineType);
            AddLayer(document, "LayerGlassTypes", 1, solidLineType);
            AddLayer(document, "LayerElevName", 7, solidLineType);
            AddLayer(document, "LayerGlassSize", 7, solidLineType);
            AddLayer(document, "LayerFaceCover", Color.DarkGreen, solidLineType);

            // Snap modes are set only on first setup, together with the layers.
            document.osnapMode = OsnapMode.osNear | OsnapMode.osEnd | OsnapMode.osMiddle | OsnapMode.osCen | OsnapMode.osInt | OsnapMode.osQuad |
                                 OsnapMode.osTan | OsnapMode.osPer | OsnapMode.osGeometric;
        }

        /// <summary>
        /// Stores colorIndex minus one, so passing 7 gives ColorIndex 6.
        /// </summary>
        void AddLayer(vdDocument document, string layerName, short colorIndex, vdLineType lineType)
        {
            colorIndex--;
            vdColor color = new vdColor();
            color.ColorIndex = colorIndex;
            document.Layers.Add(new vdLayer
            {
                Name = layerName,
                PenColor = color,
                LineType = lineType
            });
        }

        /// <summary>
        /// Creates a layer with a true RGB pen colour rather than an indexed one. Only the
        /// face-cover layer uses it.
        /// </summary>
        void AddLayer(vdDocument document, string layerName, Color color, vdLineType lineType)
        {
            document.Layers.Add(new vdLayer
            {
                Name = layerName,
                PenColor = new vdColor(color)
            });
        }

        /// <summary>
        /// Draws one assembly cut. It skips hidden cuts and checks whether the cut's label is in
        /// the excluded list. It then branches on the trimmed part type into horizontal, vertical,
        /// door or arch geometry. Each branch sets the active layer before adding its entity, which
        /// places the entity on that layer. Part types with no case here draw nothing.
        /// </summary>
        void DrawCuts(Elevation elevation, vdDocument document, ElevationMetadata metadata, vdLayout model, CalvobexMath CalvobexMath, List<AssemblyCut> excludedCuts, AssemblyCut cut, Dictionary<string, Lite> litesByLabel = null)
        {
            if (cut.Visibility == 0)
            {
                return;
            }

            double tx, rx, angle, profileDrop, leftX, topY, topLength, bottomLength;
            
            bool foundAnything = false;
            // A match on any excluded label marks the cut. Labels are compared exactly, and the
            // loop runs through the whole list rather than stopping at the first match.
            for (int j = 1; j <= excludedCuts.Count; j++)
            {
                if (cut.Label == excludedCuts[j - 1].Label)
                {
                    foundAnything = true;
                }
            }

            var partType = cut.PartType.Trim();
            switch (partType)
            {
                case "Head":
                case "Door Frame Head":
                case "SubHead":
                case "Sill":
                case "SubSill":
                case "DoorHead":
                case "Horizontal":
                case "Horizontal 2":
                case "Horizontal 3":
                case "Horizontal 4":
                case "HorizArch":
                case "Glastop Horz":
                case "HozTranStop":
                    #region horizontal cuts
                    // Horizontal members: the run tx is the cut length less the mitre allowance
                    // for the profile at this slope, converted to a horizontal length and then
                    // trimmed by the bottom mitres. profileDrop is the member's vertical thickness
                    // at that slope. topLength and bottomLength are the differences between the
                    // top and bottom mitres at each end.
                    rx = cut.Slope;

                    angle = CalvobexMath.SlopeToAngle(rx);

                    // outerLength is removed from LengthX before the length is converted to a
                    // horizontal run at the given angle, so the helper's results shape the whole
                    // outline.
                    var outerLength = CalvobexMath.GetCutLengthRequiredForMiteredEnd(cut.Profile, angle);
                    tx = CalvobexMath.GetAdjacentLength(cut.LengthX - outerLength, angle);

                    profileDrop = cut.Profile * CalvobexMath.Hipo(rx);

                    leftX = cut.LeftX;
                    topY = cut.TopLeftY;
                    // The outline starts at the left bottom mitre, so a mitred left end begins
                    // further right.
                    leftX += cut.MiterBottomLeft;
                    tx = tx - cut.MiterBottomLeft - cut.MiterBottomRight;
                    topLength = cut.MiterTopLeft - cut.MiterBottomLeft;
                    bottomLength = cut.MiterTopRight - cut.MiterBottomRight;

                    // Exclusion takes priority over everything. Otherwise glass stops go to
                    // LayerStops and the rest go to LayerMetal.
                    if (foundAnything)
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerExclude");
                    }
                    else if (partType == "Glastop Horz")
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerStops");
                    }
                    else
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerMetal");
                    }

                    gPoints gPath = new gPoints();

                    // Corners: top-left; top-right along the slope; bottom-right pulled back by
                    // bottomLength; bottom-left pushed in by topLength. With left 10, top 50, tx
                    // 30, slope 0, drop 2 and no mitres, this gives (10,50), (40,50), (40,48),
                    // (10,48).
                    gPath.Add(new gPoint(leftX, topY, 0));
                    gPath.Add(new gPoint(leftX + tx, topY + (tx * rx), 0));
                    gPath.Add(new gPoint(leftX + tx - bottomLength, (topY + (tx * rx) - profileDrop) - (rx * bottomLength), 0));
                    gPath.Add(new gPoint(leftX + topLength, (topY - profileDrop) + (rx * topLength), 0));
                    gPath.makeClosed();

                    vdPolyline hl = new vdPolyline(document, gPath);
                   
                    hl.LineType.IsByLayer();
                    // The cut label is stored on the entity so it can be matched back to its cut.
                    hl.Label = cut.Label;

                    model.Entities.Add(hl);
                    break;
                #endregion
                case "Vertical":
                case "WJamb Left":
                case "WJamb Right":
                case "DoorJambL":
                case "DoorJambR":
                case "door glass":
                case "Split":
                case "panel glass":
                case "wind glass":
                case "transom glass":
                case "Glastop Vert":
                case "VertTranStop":
                    #region vertical cuts
                    // Glass shapes use the full cut width; framing uses only the profile width.
                    if (partType == "panel glass" || partType == "wind glass" || partType == "door glass" || partType == "transom glass")
                    {
                        tx = cut.LengthX;
                    }
                    else
                    {
                        tx = cut.Profile;
                    }
                    rx = cut.Slope;

                    profileDrop = cut.LengthY;
                    leftX = cut.LeftX;
                    topY = cut.TopLeftY;
                    // The height is LengthY less the right top and bottom mitres, and the outline
                    // starts below the top-right mitre.
                    topY -= cut.MiterTopRight;
                    profileDrop = profileDrop - cut.MiterTopRight - cut.MiterBottomRight;
                    topLength = cut.MiterTopLeft - cut.MiterTopRight;
                    bottomLength = cut.MiterBottomLeft - cut.MiterBottomRight;

                    // Excluded cuts go to LayerExclude. For the others, the later checks replace
                    // LayerMetal with LayerGlass for glass and LayerStops for glass stops.
                    if (foundAnything)
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerExclude");
                    }
                    else
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerMetal");
                        if (partType == "panel glass" || partType == "door glass" || partType == "transom glass")
                        {
                            document.ActiveLayer = document.Layers.FindName("LayerGlass");
                        }
                        if (partType == "wind glass")
                        {
                            document.ActiveLayer = document.Layers.FindName("LayerGlass");
                        }
                        if (partType == "Glastop Vert")
                        {
                            document.ActiveLayer = document.Layers.FindName("LayerStops");
                        }
                    }

                    gPoints gPath2 = new gPoints();

                    // Corners: top-left; top-right, raised by slope times width and dropped by
                    // topLength; bottom-right, raised by bottomLength; bottom-left. With left 0,
                    // top 100, width 2, slope 0, height 60 and no mitres, this gives (0,100),
                    // (2,100), (2,40), (0,40).
                    gPath2.Add(new gPoint(leftX, topY));
                    gPath2.Add(new gPoint(leftX + tx, topY - topLength + (tx * rx)));
                    gPath2.Add(new gPoint(leftX + tx, topY - profileDrop + bottomLength));
                    gPath2.Add(new gPoint(leftX, topY - profileDrop));

                    gPath2.makeClosed();

                    vdPolyline vl = new vdPolyline(document, gPath2);
                    vl.Label = cut.Label;

                    // Hatching depends on the layer, so excluded glass on LayerExclude stays
                    // unhatched. The lite's own pattern is used when its label is known and the
                    // pattern is set; otherwise the settings default applies. litesByLabel must be
                    // non-null whenever a cut reaches this point.
                    if (document.ActiveLayer.Name == "LayerGlass")
                    {
                        var hatchPattern = (litesByLabel.ContainsKey(cut.Label) ? litesByLabel[cut.Label].HatchPattern : null) ?? DrawingSettings.GlassHatchPattern;
                        MakeGlassHatch(vl, hatchPattern);
                    }
                    else if (cut.IsAlternate)
                    {
                        // Alternate framing is drawn with a dark orange pen.
                        vl.PenColor = new vdColor(Color.DarkOrange);
                    }

                    model.Entities.Add(vl);
                    break;
                #endregion
                case "Door Top Rail":
                case "Door Mid Rail":
                case "Door Bottom Rail":
                case "Door Vertical Glass Stop":
                case "Door Horizontal Glass Stop":
                case "Door Hinge Stile":
                case "Door Lock Stile":
                case "Door Meeting Stile":
                    #region door cuts
                    // Door parts are drawn as plain rectangles on LayerDoors, whether or not they
                    // are in the excluded list. Subframe doors shift right by the frame's left
                    // jamb profile. Stiles and vertical stops measure profile by LengthY; rails
                    // and horizontal stops measure LengthX by profile.
                    int panelNumber = cut.PanelNumber;
                    var doorFrame = elevation.DoorFrames[panelNumber];
                    double extraOffset = doorFrame.IsSubFrame ? (float)doorFrame.LeftJambProfile : 0;
                    leftX = cut.LeftX + extraOffset;
                    topY = cut.TopLeftY;

                    if (cut.PartType == "Door Vertical Glass Stop" ||
                        cut.PartType == "Door Hinge Stile" ||
                        cut.PartType == "Door Lock Stile" ||
                        cut.PartType == "Door Meeting Stile")
                    {
                        tx = cut.Profile;
                        profileDrop = cut.LengthY;
                    }
                    else
                    {
                        tx = cut.LengthX;
                        profileDrop = cut.Profile;
                    }

                    document.ActiveLayer = document.Layers.FindName("LayerDoors");
                    DrawPolyLine(document, leftX, topY, tx, profileDrop);
                    break;
                #endregion
                case "SubArch":
                case "arch glass":
                case "Arch":
                    #region arches
                    // The layer choice mirrors the other branches: excluded, arch glass, or the
                    // arch layer.
                    if (foundAnything)
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerExclude");
                    }
                    else if (partType == "arch glass")
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerGlass");
                    }
                    else
                    {
                        document.ActiveLayer = document.Layers.FindName("LayerArches");
                    }

                    leftX = cut.LeftX;
                    topY = cut.TopLeftY;
                    double archCenterToEndHeight;
                    double archWidth = cut.LengthX;
                    archCenterToEndHeight = cut.LengthY;
                    // The arc is centred at the cut's top-left, with radius LengthX, and spans
                    // angles symmetric about the vertical. With width 40 and height 20 the sine is
                    // 0.5, giving an arc from pi/6 to 5pi/6 (30 to 150 degrees).
                    double archSineValue = archCenterToEndHeight / archWidth;
                    double archSpanAngle = CalvobexMath.Asin(archSineValue);
                    vdArc gr = new vdArc(document, new gPoint(leftX, topY), archWidth, archSpanAngle, Math.PI - archSpanAngle);
                    
                    if (document.ActiveLayer.Name == "LayerGlass")
                    {
                        gr.Label = cut.Label;
                    }

                    //want to make the arches draw as polylines--different code and don't
                    //know how this will affect the dims bit
                    gPoints points = gr.GetSamplePoints(20, 0);
                    // Each sampled point is shifted by the arc's centre, which places it in model
                    // coordinates.
                    foreach (gPoint point in points)
                    {
                        point.x = point.x + gr.Center.x;
                        point.y = point.y + gr.Center.y;
                    }

                    // Arch glass becomes a closed, hatched polyline; framing arches stay open.
                    if (partType == "arch glass")
                    {
                        points.makeClosed();
                        var polyline = new vdPolyline(document, points);
                        var hatchPattern = DrawingSettings.GlassHatchPattern;

                        if (litesByLabel.ContainsKey(cut.Label))
                            hatchPattern = litesByLabel[cut.Label].HatchPattern ?? DrawingSettings.GlassHatchPattern;

                        MakeGlassHatch(polyline, hatchPattern);
                        polyline.Label = cut.Label;
                        model.Entities.Add(polyline);
                    }
                    else
                    {
                        var polyline = new vdPolyline(document, points);
                        polyline.Label = cut.Label;
                        model.Entities.Add(polyline);
                    }

                    //this code does the dims bit
                    if (partType != "arch glass")
                    {
                        // This is the inner edge of a framing arch. The radius is reduced by the
                        // profile, and the sine is clamped at 1 so Asin stays defined. With height
                        // 20, width 40 and profile 2, the sine is 20/38.
                        archSineValue = archCenterToEndHeight / (archWidth - cut.Profile);
                        if (archSineValue >= 1)
                        {
                            archSineValue = 1;
                        }
                        archSpanAngle = CalvobexMath.Asin(archSineValue);
                        vdArc arc = new vdArc(document, new gPoint(leftX, topY), archWidth - cut.Profile, archSpanAngle, Math.PI - archSpanAngle);
                        model.Entities.Add(arc);
                    }
                    break;
                #endregion
            }
        }


        /// <summary>
        /// Applies a glass fill to a polyline, reusing any hatch settings it already has. Pattern 0
        /// gives a solid black fill with alpha blending 0. Any other value is cast straight to
        /// VdConstFill and drawn in blue with alpha 255, so stored pattern numbers must be
        /// VdConstFill values.
        /// </summary>
        static void MakeGlassHatch(vdPolyline polyline, int hatchPattern)
        {
            var glassHatchProperties = polyline.HatchProperties ?? new vdHatchProperties();

            if (hatchPattern == 0)
            {
                glassHatchProperties.FillMode = VdConstFill.vdFillModeSolid;
                glassHatchProperties.FillColor.FromRGB(0, 0, 0);
                glassHatchProperties.FillColor.AlphaBlending = 0;
            }
            else
            {
                if (hatchPattern != (int)glassHatchProperties.FillMode)
                    glassHatchProperties.FillMode = (VdConstFill)hatchPattern;

                glassHatchProperties.FillColor.ByColorIndex = true;
                glassHatchProperties.FillColor.AlphaBlending = 255;
                glassHatchProperties.FillColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwBlue);
            }

            polyline.HatchProperties = glassHatchProperties;
        }

        /// <summary>
        /// Draws each cover as a profile-tall rectangle from its top-left corner, in the configured
        /// stroke colour. It then sets the active pen back to BYLAYER, so later entities take their
        /// layer's colour.
        /// </summary>
        void DrawHorizontalCovers(vdDocument document, Elevation elevation, IEnumerable<AssemblyCut> horizontalCovers)
        {
            document.ActiveLayer = document.Layers.FindName("LayerFaceCover");
            document.ActivePenColor = new vdColor(DrawingSettings.FaceCoverStrokeColor);
            foreach (var item in horizontalCovers)
            {
                var polyline = CreateRectangle(document, item.LeftX, item.TopLeftY, item.LengthX, item.Profile);
                document.Model.Entities.AddItem(polyline);
            }
            document.ActivePenColor = new vdColor(vdColor.ColorType.BYLAYER);
        }

        /// <summary>
        /// Draws a door handle and swing arrow for every door of the elevation.
        /// </summary>
        void DrawDoorHandlesAndSwingLines(vdDocument document, Elevation elevation)
        {
            document.ActiveLayer = document.Layers.FindName("LayerDoors");

            // door.Panel is one-based. It is reduced by one to index Metadata.Panels but used
            // unchanged as the key into DoorFrames.
            foreach (var door in elevation.Doors.Values)
            {
                var panel = elevation.Metadata.Panels[door.Panel - 1];
                var df = elevation.DoorFrames[door.Panel];

                double offsetLeft = df.IsSubFrame ? (float)df.LeftJambProfile : 0;

                // A pair gets two handles, one either side of the centre gap, and an arrow on each
                // half leaf. With panel X 10, width 72 and WidthDeduct 1, the handles start at
                // 43.1 and 46.9. Any hinge value other than "Pair" or "Right" is drawn as a left
                // hinge.
                if (door.Hinge == "Pair")
                {
                    DrawDoorHandle(document,
                    (panel.X + offsetLeft) + (door.Width / 2) - (door.WidthDeduct / 2) - 2.4);

                    DrawDoorHandle(document,
                        (panel.X + offsetLeft) + door.Width / 2 + door.WidthDeduct / 2 + 0.4);

                    // Each arrow receives the door height as its top and the height less the
                    // bottom gap as its length.
                    double topLeftX = panel.X + offsetLeft + door.Width / 2;
                    double doorHeight = door.Height;
                    double doorWidth = door.Width / 2;
                    double doorHeightMinusBottomGap = door.Height - door.BottomDoorGap;
                    DrawRightHingeSwingArrow(document, topLeftX, doorHeight, doorWidth, doorHeightMinusBottomGap);

                    topLeftX = panel.X + offsetLeft;
                    doorHeight = door.Height;
                    doorWidth = door.Width / 2;
                    doorHeightMinusBottomGap = door.Height - door.BottomDoorGap;
                    DrawLeftHingeSwingArrow(document, topLeftX, doorHeight, doorWidth, doorHeightMinusBottomGap);
                }
                else if (door.Hinge == "Right")
                {
                    // A right-hinged door has its handle one unit in from its left edge. A
                    // left-hinged door has its handle starting three units in from its right edge.
                    DrawDoorHandle(document,
                        panel.X + offsetLeft + 1);

                    double topLeftX = panel.X + offsetLeft;
                    double doorHeight = door.Height;
                    double doorWidth = door.Width;
                    double doorHeightMinusBottomGap = door.Height - door.BottomDoorGap;
                    DrawRightHingeSwingArrow(document, topLeftX, doorHeight, doorWidth, doorHeightMinusBottomGap);
                }
                else
                {
                    DrawDoorHandle(document,
                        (panel.X + offsetLeft) + door.Width - 3);

                    double topLeftX = panel.X + offsetLeft;
                    double doorHeight = door.Height;
                    double doorWidth = door.Width;
                    double doorHeightMinusBottomGap = door.Height - door.BottomDoorGap;
                    DrawLeftHingeSwingArrow(document, topLeftX, doorHeight, doorWidth, doorHeightMinusBottomGap);
                }
            }
        }

        /// <summary>
        /// The handle is a 2 by 7 rectangle with its top at y = 42, drawn on the active layer.
        /// </summary>
        void DrawDoorHandle(vdDocument doc, double x)
        {
            DrawPolyLine(doc, x, 42, 2, 7);
        }

        /// <summary>
        /// Open three-point arrow whose apex sits on the left edge at mid length. The doorHeight
        /// argument is the length drawn downward from topLeftY. It uses the DOTTED type that
        /// DrawElevation registers.
        /// </summary>
        void DrawLeftHingeSwingArrow(vdDocument document, double topLeftX, double topLeftY, double doorWidth,
            double doorHeight)
        {
            var swingArrowPoints = new gPoints();
            swingArrowPoints.Add(new gPoint(topLeftX + doorWidth, topLeftY));
            swingArrowPoints.Add(new gPoint(topLeftX, topLeftY - doorHeight / 2));
            swingArrowPoints.Add(new gPoint(topLeftX + doorWidth, topLeftY - doorHeight));
            var swingArrowLine = new vdPolyline(document, swingArrowPoints);
            swingArrowLine.LineType = document.LineTypes.FindName("DOTTED");
            document.Model.Entities.Add(swingArrowLine);
        }

        /// <summary>
        /// Mirror of the left-hinge arrow, with the apex on the right edge at mid length.
        /// </summary>
        void DrawRightHingeSwingArrow(vdDocument document, double topLeftX, double topLeftY, double doorWidth,
            double doorHeight)
        {
            var swingArrowPoints = new gPoints();
            swingArrowPoints.Add(new gPoint(topLeftX, topLeftY));
            swingArrowPoints.Add(new gPoint(topLeftX + doorWidth, topLeftY - doorHeight / 2));
            swingArrowPoints.Add(new gPoint(topLeftX, topLeftY - doorHeight));
            var swingArrowLine = new vdPolyline(document, swingArrowPoints);
            swingArrowLine.LineType = document.LineTypes.FindName("DOTTED");
            document.Model.Entities.Add(swingArrowLine);
        }


        /// <summary>
        /// Re-applies glass hatches after lite patterns change, without redrawing. Labelled
        /// polylines on LayerGlass are removed and reinserted at the front of the entity list, so
        /// they draw before the rest. The default pattern comes from DrawingSettings.
        /// </summary>
        public void UpdateGlassHatches(vdDocument document, Elevation elevation)
        {
            var litesByLabel =
                elevation.Lites.ToDictionary(l => l.Label);

            foreach (var entity in document.Model.Entities)
            {
                if (entity is vdPolyline &&
                    (((((vdPolyline)entity).Layer).Name == "LayerGlass") && (((vdPolyline)entity).Label != null)))
                {
                    vdPolyline pl = ((vdPolyline)entity);

                    document.Model.Entities.RemoveItem(pl);
                    var hatchPattern = (litesByLabel.ContainsKey(pl.Label))
                        ? litesByLabel[pl.Label].HatchPattern ?? DrawingSettings.GlassHatchPattern
                        : DrawingSettings.GlassHatchPattern;

                    MakeGlassHatch(pl, hatchPattern);
                    document.Model.Entities.InsertAt(0, pl);
                }
            }
        }

        public void DrawGlassInformation(vdDocument document, Elevation elevation)
        {
            vdEntities entities = document.Model.Entities;

            //Remove any existing glass size/type/label
            var entitiesToRemove = new List<vdFigure>();
            // Old glass text is collected first and removed after the loop, rather than while the
            // entities are being enumerated.
            foreach (var entity in document.Model.Entities)
            {
                if (entity is vdText)
                {
                    vdText t = (vdText) entity;
                    if (t.Layer.Name == "LayerGlassTypes" || t.Layer.Name == "LayerGlassSize" || t.Layer.Name == "LayerLabels")
                    {
                        entitiesToRemove.Add(t);
                    }
                }
            }

            foreach (var item in entitiesToRemove)
            {
                entities.RemoveItem(item);
            }

            // Labels and sizes are drawn before types. Neither call does any further clearing.
            DrawGlassLabelsAndSizes(document, elevation);
            DrawGlassTypes(document, elevation);
        }

        void DrawGlassLabelsAndSizes(vdDocument document, Elevation elevation)
        {
            var litesByLabel =
                elevation.Lites.ToDictionary(l => l.Label);

            foreach (var cut in elevation.AssemblyCuts)
            {
                // With OnlyShowGlassInfoForAssignedGlass on, only cuts whose label has a lite get
                // text; otherwise every glass cut does.
                var cutHasLabel = this.DrawingSettings.OnlyShowGlassInfoForAssignedGlass ? litesByLabel.ContainsKey(cut.Label) : true;
                string partType = cut.PartType.Trim();
                switch (partType)
                {
                    case "panel glass":
                    case "wind glass":
                    case "door glass":
                    case "transom glass":
                        // The text sits at the cut's centre: left 10, width 30, top 80 and height
                        // 40 give (25, 60).
                        double x = cut.LeftX + 0.5 * cut.LengthX;
                        double y = cut.TopLeftY - 0.5 * cut.LengthY;
                        if (!cutHasLabel)
                        {
                            break;
                        }
                        AddGlassLocationTextToOpening(document, cut, x, y);
                        AddGlassSizeTextToOpening(document, x, y, cut);
                        break;
                    case "arch glass":
                        x = cut.LeftX;
                        // For arch glass with top 80, width 40 and height 20, the label goes at y
                        // = 106. The size call then gets y = 111 and draws 2 below that.
                        y = cut.TopLeftY - 4 + (0.5 * (cut.LengthX + cut.LengthY));
                        if (cutHasLabel)
                        {
                            AddGlassLocationTextToOpening(document, cut, x, y);
                            y += 5;
                            AddGlassSizeTextToOpening(document, x, y, cut);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Puts the cut label at the given point, centred on its baseline, on LayerLabels, and tags
        /// the text with the label.
        /// </summary>
        static void AddGlassLocationTextToOpening(vdDocument document, AssemblyCut cut, double iXPos, double iYPos)
        {
            document.ActiveLayer = document.Layers.FindName("LayerLabels");
            var text = new vdText(document, cut.Label, new gPoint(iXPos, iYPos), g_pTxtDraw);
            text.HorJustify = VdConstHorJust.vdhjCenter;
            text.VerJustify = VdConstVerJust.vdvjBaseLine;
            text.Label = cut.Label;
            document.Model.Entities.Add(text);
        }

        /// <summary>
        /// Writes the glass size 2 units below the point at height 2.25. Glass wider than 30 gets
        /// "W x H" on one line. Narrower glass stacks the width, "x" and the height on three lines.
        /// Both sizes go through Fract.MakeFraction with the feet setting and 64.
        /// </summary>
        void AddGlassSizeTextToOpening(vdDocument document, double iXPos, double iYPos, AssemblyCut cut)
        {
            document.ActiveLayer = document.Layers.FindName("LayerGlassSize");
            string sText;
            double length = cut.LengthX;
            double height = cut.LengthY;

            if (length > 30)
            {
                sText = Fract.MakeFraction(length, DrawingSettings.ShowFeetInDimensions, 64) + " x "
                        + Fract.MakeFraction(height, DrawingSettings.ShowFeetInDimensions, 64);
            }
            else
            {
                sText = Fract.MakeFraction(length, DrawingSettings.ShowFeetInDimensions, 64) + "\\Px\\P"
                        + Fract.MakeFraction(height, DrawingSettings.ShowFeetInDimensions, 64);
            }

            var text = new vdMText(document, sText, new gPoint(iXPos, iYPos - 2), 2.25);
            text.HorJustify = VdConstHorJust.vdhjCenter;
            text.VerJustify = VdConstVerJust.vdvjBaseLine;
            text.Label = cut.Label;
            document.Model.Entities.Add(text);
        }

        /// <summary>
        /// Numbers the panels from 1, under each panel's centre at y = -9. Metadata.Panels must
        /// have at least NumberOfPanels entries.
        /// </summary>
        void DrawPanelNumbers(vdDocument document, Elevation oElevation)
        {
            document.ActiveLayer = document.Layers.FindName("LayerNumbers");
            for (int i = 1; i <= oElevation.NumberOfPanels; i++)
            {
                var panel = oElevation.Metadata.Panels[i - 1];
                var panelNumberText = new vdText(document, i.ToString(), new gPoint(panel.X + panel.Width / 2, -9), 4);
                panelNumberText.HorJustify = VdConstHorJust.vdhjCenter;
                panelNumberText.VerJustify = VdConstVerJust.vdvjBaseLine;
                document.Model.Entities.Add(panelNumberText);
            }
        }

        /// <summary>
        /// Sets the shared bulkhead height first, because the right and left dimension code both
        /// read it. It then sets the style and draws the top, right and left sides; no bottom
        /// dimensions are drawn.
        /// </summary>
        void DrawDimensions(vdDocument document, Elevation elevation)
        {
            allPanelBulkheadHeight = GetAllPanelBulkheadHeight(elevation.Metadata.Panels);
            
            SetDimensionStyles(document, DrawingSettings);
            DrawTopDimensions(document, elevation);
            DrawRightDimensions(document, elevation);
            DrawLeftDimensions(document, elevation);
        }

        /// <summary>
        /// Builds the left-side stack. Arch heights come first, then the daylight opening columns,
        /// which leave LeftDimensionXPosition past themselves. The optional wall jamb, door jamb
        /// and rough opening dimensions and the frame height are then deduplicated, sorted shortest
        /// first and stepped outward from that position. Caulk joint dimensions share the frame's
        /// line.
        /// </summary>
        void DrawLeftDimensions(vdDocument document, Elevation elevation)
        {
            List<vdDimension> leftDimensions = new List<vdDimension>();
            double leftDimensionX = 0;
            LeftDimensionXPosition = InitialDimensionStep;

            double tallestArchHeight = 0;
            foreach (var arch in elevation.Metadata.Arches)
            {
                if (arch.Height <= 0)
                    break;

                // archTopY is an absolute Y, so tallestArchHeight keeps the highest such Y rather
                // than a height.
                var archTopY = elevation.OriginalHeight + arch.Height;
                tallestArchHeight = Math.Max(tallestArchHeight, archTopY);
                vdDimension archDim = new vdDimension(document);
                archDim.dimType = VdConstDimType.vdDimTypeAligned;
                archDim.Rotation = -Math.PI / 2;
                archDim.DefPoint1 = new gPoint(leftDimensionX, elevation.OriginalHeight);
                archDim.DefPoint2 = new gPoint(leftDimensionX, archTopY);
                archDim.LinePosition = new gPoint(leftDimensionX - LeftDimensionXPosition * DimensionScaleX, 0);
                // The position moves outward only when the dimension is actually added, so a
                // repeated arch span takes no extra line.
                if (TryAddToDimensionSet(leftDimensions, archDim))
                {
                    LeftDimensionXPosition += DimensionStepSpacing;
                }
            }

            LeftDimensionXPosition = InitialDimensionStep; //reset

            // Daylight dimensions go into leftDimensions with their own line positions and are not
            // restepped below.
            DrawDaylightOpeningDimensions(document, elevation, leftDimensions);

            var additionalLeftDims = new List<vdDimension>();
            if (DrawingSettings.DrawWallJambDimension)
            {
                additionalLeftDims.AddRange(DrawWallJambDimension(document, elevation, leftDimensions));
            }

            if (DrawingSettings.DrawDoorJambDimension)
            {
                additionalLeftDims.AddRange(CreateDoorJambDimensions(document, elevation));
            }

            // The lowest point skips door panels. The highest point takes the tallest member top
            // or arch top.
            var lowestPoint = CalcLowestPoint(elevation);
            var highestPoint = CalcHighestPoint(elevation, tallestArchHeight);

            var framingSystem = elevation.Frame;
            vdDimension frameDim;

            // With a uniform bulkhead and no top or bottom joints, an elevation containing any
            // door panel measures the frame from 0. Otherwise the frame is measured from the
            // lowest non-door panel.
            if (allPanelBulkheadHeight > 0 && framingSystem.TopCaulkJoint == 0 && framingSystem.BottomCaulkJoint == 0)
            {
                //we have a bulkhead and don't have top or bottom CJ's, shift down frame dim
                var doorPanel = elevation.Metadata.Panels.Any(p => p.HasDoorFrame);
                if (doorPanel)
                {
                    //We have a single door panel, frame height dim should show full height frame
                    frameDim = DrawElevationHeightDimension(document, elevation, tallestArchHeight, leftDimensions, 0, highestPoint);
                }
                else
                {
                    frameDim = DrawElevationHeightDimension(document, elevation, tallestArchHeight, leftDimensions, lowestPoint, highestPoint);
                }
            }
            else
            {
                frameDim = DrawElevationHeightDimension(document, elevation, tallestArchHeight, leftDimensions, lowestPoint, highestPoint);
            }

            if (DrawingSettings.DrawRoughOpeningDimension)
            {
                if (framingSystem.TopCaulkJoint != 0 || framingSystem.BottomCaulkJoint != 0)
                {
                    additionalLeftDims.Add(DrawRoughOpeningHeight(document, elevation, lowestPoint, highestPoint, additionalLeftDims));
                }
            }

            // Sorting shortest first before deduplication decides which of two dimensions with
            // equal definition points is kept: the earlier one in this order.
            additionalLeftDims.Sort((d1, d2) => d1.DimLength.CompareTo(d2.DimLength));

            var additionalDimensionSet = new List<vdDimension>();
            foreach (var dim in additionalLeftDims)
            {
                TryAddToDimensionSet(additionalDimensionSet, dim);
            }

            //Remove any dupes of the frame. Frame dim has priority
            additionalDimensionSet.RemoveAll(d => d.DefPoint1.y == frameDim.DefPoint1.y && d.DefPoint2.y == frameDim.DefPoint2.y);

            // The frame dimension joins after duplicates are removed, so it is never removed
            // itself.
            additionalDimensionSet.Add(frameDim);
            additionalDimensionSet.Sort((d1, d2) => d1.DimLength.CompareTo(d2.DimLength));

            // Each dimension gets its own line, with the shortest nearest the frame. If the
            // daylight columns ended at 24, the first line is at x = -24 and the next at -32.
            foreach (var dim in additionalDimensionSet)
            {
                dim.LinePosition.x = leftDimensionX - LeftDimensionXPosition;
                LeftDimensionXPosition += DimensionStepSpacing;
            }

            leftDimensions.AddRange(additionalDimensionSet);
            // Reversed, so the last-placed, outermost dimension is added to the model first.
            leftDimensions.Reverse();

            if (DrawingSettings.DrawRoughOpeningDimension)
            {
                // Placed after the stacking loop, so the frame dimension's final line position is
                // known.
                AddTopAndBottomCaulkJointDimensions(leftDimensions, frameDim.LinePosition.x, document, elevation, lowestPoint, highestPoint);
            }

            foreach (var dim in leftDimensions)
            {
                document.Model.Entities.Add(dim);
            }
        }

        /// <summary>
        /// Adds the top and bottom caulk joint dimensions straight to the model, on the frame's
        /// line. Their text is fixed 3 units beyond the outer end of each span. The bottom one is
        /// skipped when the lowest point is 0.
        /// </summary>
        void AddTopAndBottomCaulkJointDimensions(List<vdDimension> leftDimensions, double linePosition, vdDocument document, Elevation elevation, double lowestPoint, double highestPoint)
        {
            var framingSystem = elevation.Frame;

            if (framingSystem.BottomCaulkJoint > 0 && lowestPoint > 0)
            {
                //draw bottom CJ dim
                vdDimension bDim2 = new vdDimension(document);
                bDim2.dimType = VdConstDimType.vdDimTypeAligned;
                bDim2.Rotation = -Math.PI / 2;
                bDim2.DefPoint1 = new gPoint(0, lowestPoint);
                bDim2.DefPoint2 = new gPoint(0, lowestPoint - framingSystem.BottomCaulkJoint);
                bDim2.LinePosition = new gPoint(linePosition);
                // With lowest point 4 and bottom joint 0.5, the span runs from 4 down to 3.5 and
                // the text sits at y = 1.
                bDim2.TextPosition = new gPoint(bDim2.LinePosition.x, lowestPoint - 3);
                bDim2.UsingDefaultTextPosition = false;
                document.Model.Entities.Add(bDim2);
            }

            double topCaulkJointHeight = framingSystem.TopCaulkJoint;
            if (topCaulkJointHeight > 0)
            {
                //draw top CJ dim
                vdDimension tDim = new vdDimension(document);
                tDim.dimType = VdConstDimType.vdDimTypeAligned;
                tDim.Rotation = -Math.PI / 2;
                tDim.DefPoint1 = new gPoint(0, highestPoint);
                tDim.DefPoint2 = new gPoint(0, highestPoint + topCaulkJointHeight);
                tDim.LinePosition = new gPoint(linePosition);
                tDim.TextPosition = new gPoint(tDim.LinePosition.x, tDim.DefPoint2.y + 3);
                tDim.UsingDefaultTextPosition = false;
                document.Model.Entities.Add(tDim);
            }
        }

        /// <summary>
        /// Starts from the first vertical's top-left, then takes every panel's and right vertical's
        /// topmost Y, then the arch top. Verticals must have one more entry than Panels.
        /// </summary>
        double CalcHighestPoint(Elevation elevation, double tallestArchHeight)
        {
            var panels = elevation.Metadata.Panels;
            var verticals = elevation.Metadata.Verticals;
            double highestPoint = verticals[0].TopLeftY;
            for (int i = 0; i <= panels.Count - 1; i++)
            {
                MetaPanel panel = panels[i];
                MetaVertical rightVertical = verticals[i + 1];

                highestPoint = Math.Max(panel.GetTopMostY(), highestPoint);
                highestPoint = Math.Max(rightVertical.GetTopMostY(), highestPoint);
            }

            highestPoint = Math.Max(highestPoint, tallestArchHeight);
            return highestPoint;
        }

        /// <summary>
        /// Returns the minimum bottom Y over non-door panels. Panels at 6 and 4 plus a door give 4;
        /// an elevation of only doors gives 0.
        /// </summary>
        double CalcLowestPoint(Elevation elevation)
        {
            var panels = elevation.Metadata.Panels;

            double lowestPoint;
            var firstPanelNotDoorFrame = panels.FirstOrDefault(p => !p.HasDoorFrame);
            if (firstPanelNotDoorFrame != null)
            {
                lowestPoint = firstPanelNotDoorFrame.Y;

                foreach (var panel in panels)
                {
                    if (!panel.HasDoorFrame)
                    {
                        lowestPoint = Math.Min(lowestPoint, panel.Y);
                    }
                }
            }
            else
            {
                lowestPoint = 0;
            }

            return lowestPoint;
        }

        /// <summary>
        /// Adds the dimension unless one with equal definition points is already present. The
        /// result tells callers whether to step to the next line.
        /// </summary>
        bool TryAddToDimensionSet(List<vdDimension> dimensionSet, vdDimension dimension)
        {
            var exists = dimensionSet.Any(d => d.DefPoint1 == dimension.DefPoint1 && d.DefPoint2 == dimension.DefPoint2);
            if (exists)
                return false;

            dimensionSet.Add(dimension);
            return true;
        }

        /// <summary>
        /// Spans the rough opening from the lowest point less the bottom joint, clamped at 0, to
        /// the highest point plus the top joint. Lowest 4, joint 0.5, highest 100 and top joint
        /// 0.75 give 3.5 to 100.75. Its line position is replaced when the left stack is laid out.
        /// </summary>
        vdDimension DrawRoughOpeningHeight(vdDocument document, Elevation elevation, double lowestPoint, double highestPoint, List<vdDimension> leftDimensions)
        {
            FramingSystem framingSystem = elevation.Frame;

            vdDimension dim = new vdDimension(document);
            dim.dimType = VdConstDimType.vdDimTypeAligned;
            dim.Rotation = -Math.PI / 2;
            dim.DefPoint1 = new gPoint(0, Math.Max(lowestPoint - framingSystem.BottomCaulkJoint, 0));
            dim.DefPoint2 = new gPoint(0, highestPoint + framingSystem.TopCaulkJoint);
            dim.LinePosition = new gPoint(0 - LeftDimensionXPosition * DimensionScaleX, 0);
            if (DrawingSettings.DrawDimensionLabels)
            {
                dim.dimText = DrawingSettings.DimensionTextRoughOpening;
                // Text containing \P or \X runs over more than one line, so it is centred
                // vertically on the dimension line.
                if (dim.dimText.Contains("\\P") || dim.dimText.Contains("\\X"))
                {
                    dim.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                }
            }
            return dim;
        }

        IEnumerable<vdDimension> DrawWallJambDimension(vdDocument document, Elevation elevation, List<vdDimension> leftDimensions)
        {
            // Only cuts labelled exactly "lj" or "rj" are measured.
            List<AssemblyCut> jambs = elevation.AssemblyCuts.FindAll(c => c.Label == "lj" || c.Label == "rj");
            var jambDimensions = new List<vdDimension>();
            foreach (AssemblyCut jamb in jambs)
            {
                double bottomY = jamb.TopLeftY - jamb.LengthY;
                vdDimension dim = new vdDimension(document);
                dim.dimType = VdConstDimType.vdDimTypeAligned;
                dim.Rotation = -Math.PI / 2;
                dim.DefPoint1 = new gPoint(0, bottomY);
                // A jamb with positive slope is measured to its higher corner: top 100, slope 0.1
                // and profile 2 reach 100.2.
                if (jamb.Slope > 0)
                {
                    dim.DefPoint2 = new gPoint(0, jamb.TopLeftY + jamb.Slope * jamb.Profile);
                }
                else
                {
                    dim.DefPoint2 = new gPoint(0, jamb.TopLeftY);
                }

                dim.LinePosition = new gPoint(0 - LeftDimensionXPosition * DimensionScaleX, 0);
                if (DrawingSettings.DrawDimensionLabels)
                {
                    dim.dimText = DrawingSettings.DimensionTextWallJamb;
                    if (dim.dimText.Contains("\\P") || dim.dimText.Contains("\\X"))
                    {
                        dim.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                    }
                }

                jambDimensions.Add(dim);
            }

            return jambDimensions;
        }

        /// <summary>
        /// Measures the door jambs of each door panel. Subframe panels use cuts whose labels start
        /// with "v" plus the panel number or the number before it. Other doors use every cut whose
        /// label starts with "dj". Labels containing "/" are left out.
        /// </summary>
        IEnumerable<vdDimension> CreateDoorJambDimensions(vdDocument document, Elevation elevation)
        {
            List<vdDimension> doorJambDimensions = new List<vdDimension>();

            foreach (var panel in elevation.Metadata.Panels)
            {
                List<AssemblyCut> doorJambCuts = null;
                if (panel.HasDoorFrame)
                {
                    if (panel.DoorFrame.IsSubFrame)
                    {
                        //For subframe, the subframe panels have these jambs: v{panel minus 1} and v{panel}
                        doorJambCuts = elevation.AssemblyCuts.FindAll(
                            c => (c.Label.StartsWith("v" + (panel.Number - 1)) || c.Label.StartsWith("v" + panel.Number)) && !c.Label.Contains("/"));
                    }
                    else
                    {
                        // This finds the same "dj" cuts for every non-subframe door panel. The
                        // repeats share definition points and are dropped when the stack is
                        // deduplicated.
                        doorJambCuts = elevation.AssemblyCuts.FindAll(c => c.Label.StartsWith("dj") && !c.Label.Contains("/"));
                    }

                    foreach (AssemblyCut doorJambCut in doorJambCuts)
                    {
                        double bottomY = doorJambCut.TopLeftY - doorJambCut.LengthY;
                        vdDimension dim = new vdDimension(document);
                        dim.dimType = VdConstDimType.vdDimTypeAligned;
                        dim.Rotation = -Math.PI / 2;
                        dim.DefPoint1 = new gPoint(0, bottomY);
                        if (doorJambCut.Slope > 0)
                        {
                            dim.DefPoint2 = new gPoint(0, doorJambCut.TopLeftY + doorJambCut.Slope * doorJambCut.Profile);
                        }
                        else
                        {
                            dim.DefPoint2 = new gPoint(0, doorJambCut.TopLeftY);
                        }

                        dim.LinePosition = new gPoint(0 - LeftDimensionXPosition * DimensionScaleX, 0);
                        if (DrawingSettings.DrawDimensionLabels)
                        {
                            dim.dimText = DrawingSettings.DimensionTextDoorJamb;
                            if (dim.dimText.Contains("\\P") || dim.dimText.Contains("\\X"))
                            {
                                dim.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                            }
                        }

                        doorJambDimensions.Add(dim);
                    }
                }
            }

            return doorJambDimensions;
        }

        void DrawBulkheadDimension(vdDocument document, Elevation elevation)
        {
            if (allPanelBulkheadHeight > 0)
            {
                var bulkheadDimension = new vdDimension(document);
                bulkheadDimension.dimType = VdConstDimType.vdDimTypeAligned;
                bulkheadDimension.Rotation = Math.PI / 2;
                bulkheadDimension.DefPoint1 = new gPoint(elevation.ActualWidth, 0);
                bulkheadDimension.DefPoint2 = new gPoint(elevation.ActualWidth, allPanelBulkheadHeight);
                bulkheadDimension.LinePosition = new gPoint(elevation.ActualWidth + (RightDimensionXPosition - 4) * DimensionScaleX, 0);

                // With a sill receptor and a bulkhead of 6 or less, the text is moved below the
                // dimension to y = -3.
                if (ShouldDrawSubsillDimension(elevation.Frame)
                    && allPanelBulkheadHeight <= 6)
                {
                    bulkheadDimension.UsingDefaultTextPosition = false;
                    bulkheadDimension.TextMovement = VdConstDimTextMovement.vdDimtmUpDim;
                    bulkheadDimension.TextPosition = new gPoint(elevation.ActualWidth + (RightDimensionXPosition - 4) * DimensionScaleX, -3);
                }

                document.Model.Entities.Add(bulkheadDimension);
            }
            else
            {
                var bulkheadDims = new List<vdDimension>();
                foreach (var panel in elevation.Metadata.Panels)
                {
                    if (panel.HasBulkhead
                        && !bulkheadDims.Any(d => d.DefPoint2.y == panel.Y - panel.BottomCaulkJoint))
                    {
                        var dim = new vdDimension(document);
                        dim.dimType = VdConstDimType.vdDimTypeAligned;
                        dim.Rotation = Math.PI / 2;
                        var xPos = panel.X + panel.Width / 2;
                        dim.DefPoint1 = new gPoint(xPos, 0);
                        dim.DefPoint2 = new gPoint(xPos, panel.Y - panel.BottomCaulkJoint);
                        dim.LinePosition = new gPoint(xPos, 0);
                        dim.ExtLineVisible = false;
                        bulkheadDims.Add(dim);
                    }
                }

                // Sorted shortest first, so smaller dimensions are added before longer ones.
                bulkheadDims.Sort((d1, d2) => d1.DimLength.CompareTo(d2.DimLength));//put shortest first

                foreach (var dim in bulkheadDims)
                {
                    document.Model.Entities.Add(dim);
                }
            }
        }

        /// <summary>
        /// Measures the sill receptor at the right edge, from the lowest non-door panel's bottom up
        /// by the receptor profile, on the first right-hand line.
        /// </summary>
        void DrawSubSillDimension(vdDocument document, Elevation elevation)
        {
            var framingSystem = elevation.Frame;
            if (ShouldDrawSubsillDimension(framingSystem))
            {
                double subSillTopY = GetLowestPanelY(elevation);
                vdDimension dim = new vdDimension(document);
                dim.dimType = VdConstDimType.vdDimTypeAligned;
                dim.Rotation = Math.PI / 2;
                dim.DefPoint1 = new gPoint(elevation.ActualWidth, subSillTopY);
                dim.DefPoint2 = new gPoint(elevation.ActualWidth, subSillTopY + framingSystem.SillReceptorProfile);
                dim.LinePosition = new gPoint(elevation.ActualWidth + RightDimensionXPosition * DimensionScaleX, 0);
                document.Model.Entities.Add(dim);
            }
        }

        bool ShouldDrawSubsillDimension(FramingSystem frame)
        {
            return frame.HasSillReceptor && frame.SillReceptorProfile > 0;
        }

        /// <summary>
        /// Draws the right side in order: sill receptor, bulkhead, then horizontal positions.
        /// Positions measured from the subsill and from the floor are merged, with identical spans
        /// kept once, then stacked outward from the current position.
        /// </summary>
        void DrawRightDimensions(vdDocument document, Elevation elevation)
        {
            document.ActiveLayer = document.Layers.FindName("LayerDimsRgt");
            document.ActiveDimStyle = document.DimStyles.FindName(DIMENSION_STYLE_NAME);

            RightDimensionXPosition = InitialDimensionStep;
            DrawSubSillDimension(document, elevation);
            DrawBulkheadDimension(document, elevation);

            var rightSideDimensions = new List<vdDimension>();
            if (DrawingSettings.DrawHorizontalPositionsFromSubsill)
            {
                // Subsill positions start above the uniform bulkhead and the bottom joint, plus
                // the receptor when measured from its top. Bulkhead 0, joint 0.5 and receptor 1.5
                // give 2.0.
                var yPos = GetAllPanelBulkheadHeight(elevation.Metadata.Panels) + elevation.Frame.BottomCaulkJoint;
                if (DrawingSettings.DrawHorizontalPositionsFromTopOfSubSill)
                {
                    yPos = yPos + elevation.Frame.SillReceptorProfile;
                }

                rightSideDimensions.AddRange(GetHorizontalPositionDimensions(document, elevation, yPos));
            }

            if (DrawingSettings.DrawHorizontalPositionsFromFinishFloor)
            {
                var dimensions = GetHorizontalPositionDimensionsFromFinishFloor(document, elevation);
                foreach (var item in dimensions)
                {
                    TryAddToDimensionSet(rightSideDimensions, item);
                }
            }

            DrawDimensionsToDocument(document, elevation, rightSideDimensions);
        }

        /// <summary>
        /// Collects one dimension per interior horizontal, measured from 0. Each door panel also
        /// adds its door head, lowered by the head profile for subframes. The first and last
        /// horizontals are skipped. Results are ordered by top Y, with identical spans collapsed to
        /// the first. Every panel needs at least one horizontal, since First and Last throw on an
        /// empty list.
        /// </summary>
        private List<vdDimension> GetHorizontalPositionDimensionsFromFinishFloor(vdDocument document, Elevation elevation)
        {
            var panels = elevation.Metadata.Panels;
            var rightSideDimensions = new List<vdDimension>();
            foreach (var panel in panels)
            {
                var topHorizontal = panel.GlassHorizontals.First();
                var bottomHorizontal = panel.GlassHorizontals.Last();
                var doorFrame = panel.DoorFrame;
                if (doorFrame != null)
                {
                    if (doorFrame.IsSubFrame)
                    {
                        var dimension = CreateVerticalDimension(document, 0, topHorizontal.Y - doorFrame.HeadProfile);
                        dimension.dimText = DrawingSettings.DimensionTextHorizontalsFromFinishFloor;
                        rightSideDimensions.Add(dimension);
                    }
                    else
                    {
                        var dimension = CreateVerticalDimension(document, 0, topHorizontal.Y);
                        dimension.dimText = DrawingSettings.DimensionTextHorizontalsFromFinishFloor;
                        rightSideDimensions.Add(dimension);
                    }
                }

                foreach (var horizontal in panel.GlassHorizontals)
                {
                    if (horizontal == topHorizontal || horizontal == bottomHorizontal)
                        continue;

                    var dimension = CreateVerticalDimension(document, 0, horizontal.Y);
                    dimension.dimText = DrawingSettings.DimensionTextHorizontalsFromFinishFloor;
                    rightSideDimensions.Add(dimension);
                }
            }

            // Joins the bottom and top Y values into a string key, which groups identical spans.
            return rightSideDimensions
                .OrderBy(dimension => dimension.DefPoint2.y)
                .GroupBy(dimension => string.Format("{0}:{1}", dimension.DefPoint1.y, dimension.DefPoint2.y))
                .Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// Works like the floor version, but interior horizontals are measured from startY. Door
        /// heads are still measured from 0, and no label text is set.
        /// </summary>
        List<vdDimension> GetHorizontalPositionDimensions(vdDocument document, Elevation elevation, double startY)
        {
            var panels = elevation.Metadata.Panels;
            var rightSideDimensions = new List<vdDimension>();
            foreach (var panel in panels)
            {
                var topHorizontal = panel.GlassHorizontals.First();
                var bottomHorizontal = panel.GlassHorizontals.Last();
                var doorFrame = panel.DoorFrame;
                if (doorFrame != null)
                {
                    if (doorFrame.IsSubFrame)
                    {
                        rightSideDimensions.Add(CreateVerticalDimension(document, 0, topHorizontal.Y - doorFrame.HeadProfile));
                    }
                    else
                    {
                        rightSideDimensions.Add(CreateVerticalDimension(document, 0, topHorizontal.Y));
                    }
                }

                foreach (var horizontal in panel.GlassHorizontals)
                {
                    if (horizontal == topHorizontal || horizontal == bottomHorizontal)
                        continue;

                    rightSideDimensions.Add(CreateVerticalDimension(document, startY, horizontal.Y));
                }
            }

            return rightSideDimensions
                .OrderBy(dimension => dimension.DefPoint2.y)
                .GroupBy(dimension => string.Format("{0}:{1}", dimension.DefPoint1.y, dimension.DefPoint2.y))
                .Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// x is left at 0 here; DrawDimensionsToDocument later moves both points to the right edge.
        /// </summary>
        private static vdDimension CreateVerticalDimension(vdDocument document, double bottomY, double topY)
        {
            return new vdDimension(document)
            {
                dimType = VdConstDimType.vdDimTypeAligned,
                Rotation = Math.PI / 2,
                DefPoint1 = new gPoint(0, bottomY),
                DefPoint2 = new gPoint(0, topY)
            };
        }

        /// <summary>
        /// Places each dimension on its own line right of the elevation, advancing the counter
        /// before each one: starting from 12, the lines fall at 20, 28 and 36. The lists arrive
        /// ordered by top Y, so the lowest tops end up nearest the frame.
        /// </summary>
        private List<vdDimension> DrawDimensionsToDocument(vdDocument document, Elevation elevation, List<vdDimension> rightSideDimensions)
        {
            var xPos = elevation.ActualWidth;
            foreach (var dim in rightSideDimensions)
            {
                RightDimensionXPosition += DimensionStepSpacing;
                dim.dimType = VdConstDimType.vdDimTypeAligned;
                dim.Rotation = Math.PI / 2;
                dim.DefPoint1.x = dim.DefPoint2.x = xPos;
                dim.LinePosition = new gPoint(xPos + RightDimensionXPosition * DimensionScaleX, 0);
            }
            // Reversed, so the outermost dimension is added to the model first.
            rightSideDimensions.Reverse();

            foreach (var dim in rightSideDimensions)
            {
                document.Model.Entities.Add(dim);
            }

            return rightSideDimensions;
        }

        static bool HorizontalIsADoorHeader(List<MetaPanel> panels, List<MetaHorizontal> horizontals, MetaHorizontal horizontal)
        {
            return horizontals.First() == horizontal && panels[horizontal.PanelNumber].HasDoorFrame;
        }

        /// <summary>
        /// Configures the three dimension layers and the shared dimension style. DimensionColor 1
        /// and 3 make the layers red; 2 and any other value make them white. ShowFeetInDimensions
        /// selects architectural units; otherwise units are fractional with a trailing double
        /// quote. The style is created on first use and updated on every later call.
        /// </summary>
        public void SetDimensionStyles(vdDocument document, DrawingSettings drawingSettings)
        {
            vdLayer layerDimsTop = document.Layers.FindName("LayerDimsTop");
            vdLayer layerDimsRgt = document.Layers.FindName("LayerDimsRgt");
            vdLayer layerDimsLft = document.Layers.FindName("LayerDimsLft");

            document.ActiveLayer = layerDimsTop;
            switch (drawingSettings.DimensionColor)
            {
                case 1://black
                    layerDimsTop.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwRed);
                    layerDimsRgt.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwRed);
                    layerDimsLft.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwRed);
                    break;
                case 2://white
                    layerDimsTop.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
                    layerDimsRgt.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
                    layerDimsLft.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
                    break;
                case 3://red
                    layerDimsTop.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwRed);
                    layerDimsRgt.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwRed);
                    layerDimsLft.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwRed);
                    break;
                default:
                    layerDimsTop.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
                    layerDimsRgt.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
                    layerDimsLft.PenColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
                    break;
            }

            LUnitType unitType;
            if (drawingSettings.ShowFeetInDimensions)
            {
                unitType = LUnitType.vdArchitectural;
            }
            else
            {
                unitType = LUnitType.vdFractional;
            }

            vdDimstyle dimStyle = document.DimStyles.FindName(DIMENSION_STYLE_NAME);
            if (dimStyle == null)
            {
                dimStyle = document.DimStyles.Add(DIMENSION_STYLE_NAME);
            }

            if (unitType == LUnitType.vdFractional)
            {
                dimStyle.PostString = "\"";
            }
            else
            {
                dimStyle.PostString = String.Empty;
            }

            // Fractions, extension line distances, text settings, units, precision 6 and no zero
            // suppression are reapplied on every call.
            dimStyle.FractionalType = FractionalTypeEnum.vdFTEND;
            dimStyle.ExtLineDist1 = 1.5;
            dimStyle.ExtLineDist2 = 2;
            dimStyle.TextColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwWhite);
            dimStyle.TextHeight = g_pTxtDraw;
            dimStyle.TextDist = 1;
            dimStyle.DimLunit = unitType;
            dimStyle.DecimalPrecision = 6;
            dimStyle.DimZin = LZeroSuppression.vdNone;
            dimStyle.TextStyle = document.TextStyles.FindName("STANDARD");
            // Only colour 1 gets green extension lines; the others follow the layer.
            if (drawingSettings.DimensionColor == 1)
            {
                dimStyle.ExtLineColor.OldColorIndex = Convert.ToInt16(VdConstColor.vdwGreen);
            }
            else
            {
                dimStyle.ExtLineColor.ByLayer = true;
            }
            switch (drawingSettings.DimensionArrowType)
            {
                case 0: //oblique
                    vdBlock oblique = document.Blocks.FindName("_Oblique");
                    // The oblique block and the style's arrow settings are assigned only in the
                    // call that creates the block. Later calls leave the style's arrow as it
                    // already is.
                    if (oblique == null)
                    {
                        oblique = new vdBlock(document, "_Oblique");
                        var obliqueLine = new vdLine(document, new gPoint(-0.5, -0.5), new gPoint(0.5, 0.5));
                        obliqueLine.PenColor = new vdColor(vdColor.ColorType.vdcByBlock);
                        oblique.Entities.Add(obliqueLine);
                        document.Blocks.Add(oblique);
                        var arrowLength = g_pTxtDraw;
                        dimStyle.ArrowBlock = oblique;
                        dimStyle.ArrowSize = arrowLength;
                    }
                    break;
                // Any other value uses the VDDIM_DEFAULT block, sized at the standard text height.
                default://arrow
                    vdBlock dotBlock = document.Blocks.FindName("VDDIM_DEFAULT");
                    dimStyle.ArrowBlock = dotBlock;
                    var arrowLen = g_pTxtDraw;
                    dimStyle.ArrowSize = arrowLen;
                    break;
            }
        }

        /// <summary>
        /// Top dimensions are measured along a line at OriginalHeight plus the tallest arch height,
        /// so 96 with arches 10 and 14 high gives 110. Daylight rows come first, then the frame
        /// width row, then an optional rough opening row, each above the last.
        /// </summary>
        void DrawTopDimensions(vdDocument document, Elevation elevation)
        {
            document.ActiveLayer = document.Layers.FindName("LayerDimsTop");
            document.ActiveDimStyle = document.DimStyles.FindName(DIMENSION_STYLE_NAME);
            double archHeightDim = 0;
            for (int i = 0; i <= elevation.Metadata.Arches.Count - 1; i++)
            {
                MetaArch arch;
                arch = elevation.Metadata.Arches[i];
                if (arch.Height > archHeightDim)
                {
                    archHeightDim = arch.Height;
                }
            }

            double topYOfElevation = elevation.OriginalHeight + archHeightDim;

            //Note: A dim can't be drawn exactly atop of another dim, so the rows are stepped up one after another.
            TopDimensionYPosition = InitialDimensionStep;
            DrawHorizontalDaylightOpeningDimensions(document, elevation, topYOfElevation);
            DrawFrameWidthDimension(document, elevation, topYOfElevation);
        }

        /// <summary>
        /// Measures the full width from 0 to ActualWidth on the next top row, then advances the
        /// counter.
        /// </summary>
        void DrawRoughOpeningWidthDimension(vdDocument document, Elevation elevation, double topYOfElevation)
        {
            var roughOpeningDimension = new vdDimension(document);
            roughOpeningDimension.dimType = VdConstDimType.vdDimTypeAligned;
            roughOpeningDimension.DefPoint1 = new gPoint(0, topYOfElevation);
            roughOpeningDimension.DefPoint2 = new gPoint(elevation.ActualWidth, topYOfElevation);
            roughOpeningDimension.LinePosition = new gPoint(0, topYOfElevation + TopDimensionYPosition * DimensionScaleY);
            if (DrawingSettings.DrawDimensionLabels)
            {
                roughOpeningDimension.dimText = DrawingSettings.DimensionTextRoughOpening;
                if (roughOpeningDimension.dimText.Contains("\\P") || roughOpeningDimension.dimText.Contains("\\X"))
                {
                    roughOpeningDimension.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                }
            }
            document.Model.Entities.Add(roughOpeningDimension);
            TopDimensionYPosition += DimensionStepSpacing;
        }

        /// <summary>
        /// Measures from the left jamb's X to the right jamb's outer face. With rough openings on,
        /// the side caulk joints get small dimensions on the same row, with their text pushed 3
        /// units outward. The rough opening row is drawn only when the frame does not already span
        /// 0 to ActualWidth.
        /// </summary>
        void DrawFrameWidthDimension(vdDocument document, Elevation elevation, double topYOfElevation)
        {
            var verticals = elevation.Metadata.Verticals;
            var leftJamb = verticals[0];
            var rightJamb = verticals[verticals.Count - 1];

            vdDimension frameWidthDimension = new vdDimension(document);
            frameWidthDimension.dimType = VdConstDimType.vdDimTypeAligned;
            frameWidthDimension.DefPoint1 = new gPoint(leftJamb.X, topYOfElevation);
            frameWidthDimension.DefPoint2 = new gPoint(rightJamb.X + rightJamb.Profile, topYOfElevation);
            frameWidthDimension.LinePosition = new gPoint(0, topYOfElevation + TopDimensionYPosition * DimensionScaleY);
            if (DrawingSettings.DrawDimensionLabels)
            {
                frameWidthDimension.dimText = DrawingSettings.DimensionTextFrame;
                if (frameWidthDimension.dimText.Contains("\\P") || frameWidthDimension.dimText.Contains("\\X"))
                {
                    frameWidthDimension.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                }
            }

            frameWidthDimension.Rotation = 0;
            document.Model.Entities.Add(frameWidthDimension);

            if (DrawingSettings.DrawRoughOpeningDimension)
            {
                FramingSystem frame = elevation.Frame;
                double leftCaulkJointWidth = frame.LeftCaulkJoint;
                if (leftCaulkJointWidth != 0)
                {
                    vdDimension leftCaulkOvershotDimension = new vdDimension(document);
                    leftCaulkOvershotDimension.dimType = VdConstDimType.vdDimTypeAligned;
                    leftCaulkOvershotDimension.DefPoint1 = new gPoint(leftJamb.X - leftCaulkJointWidth, topYOfElevation);
                    leftCaulkOvershotDimension.DefPoint2 = new gPoint(leftJamb.X, topYOfElevation);
                    leftCaulkOvershotDimension.LinePosition = new gPoint(0, topYOfElevation + TopDimensionYPosition * DimensionScaleY);
                    leftCaulkOvershotDimension.TextPosition = new gPoint(-3, leftCaulkOvershotDimension.LinePosition.y);
                    leftCaulkOvershotDimension.UsingDefaultTextPosition = false;
                    document.Model.Entities.Add(leftCaulkOvershotDimension);
                }

                double rightCaulkJointWidth = frame.RightCaulkJoint;
                if (rightCaulkJointWidth != 0)
                {
                    vdDimension leftCaulkOvershotDimension = new vdDimension(document);
                    leftCaulkOvershotDimension.dimType = VdConstDimType.vdDimTypeAligned;
                    leftCaulkOvershotDimension.DefPoint1 = new gPoint(rightJamb.X + rightJamb.Profile, topYOfElevation);
                    leftCaulkOvershotDimension.DefPoint2 = new gPoint(rightJamb.X + rightJamb.Profile + rightCaulkJointWidth, topYOfElevation);
                    leftCaulkOvershotDimension.LinePosition = new gPoint(0, topYOfElevation + TopDimensionYPosition * DimensionScaleY);
                    leftCaulkOvershotDimension.TextPosition = new gPoint(leftCaulkOvershotDimension.DefPoint2.x + 3,
                        leftCaulkOvershotDimension.LinePosition.y);
                    leftCaulkOvershotDimension.UsingDefaultTextPosition = false;
                    document.Model.Entities.Add(leftCaulkOvershotDimension);
                }

            }

            TopDimensionYPosition += DimensionStepSpacing;

            if (DrawingSettings.DrawRoughOpeningDimension)
            {
                if (leftJamb.X != 0 || rightJamb.X + rightJamb.Profile != elevation.ActualWidth)
                {
                    DrawRoughOpeningWidthDimension(document, elevation, topYOfElevation);
                }
            }
        }

        /// <summary>
        /// Packs the horizontal daylight dimensions into rows above the elevation. Openings are
        /// made unique by their left:right span, and door panels add an entrance dimension across
        /// the full panel. Sorted shortest first, each pass takes every remaining dimension that
        /// does not overlap one already in the row. Spans 0-30, 30-60 and 0-60 give a first row
        /// with both halves, since touching is allowed, and a second row with the full span.
        /// </summary>
        void DrawHorizontalDaylightOpeningDimensions(vdDocument document, Elevation elevation, double topYOfElevation)
        {
            var dimensionsToBeDrawn = new List<vdDimension>();

            document.ActiveLayer = document.Layers.FindName("LayerDimsTop");
            document.ActiveDimStyle = document.DimStyles.FindName(DIMENSION_STYLE_NAME);

            var openings = new Dictionary<string, vdDimension>();

            foreach (var panel in elevation.Metadata.Panels)
            {
                foreach (var opening in panel.Openings)
                {
                    var key = opening.DaylightLeft.ToString() + ":" + opening.DaylightRight.ToString();
                    if (!openings.ContainsKey(key))
                    {
                        openings.Add(key, CreateHorizontalDimension(opening.DaylightLeft, opening.DaylightRight, document, DrawingSettings.DimensionTextDaylightOpening));
                    }
                }

                if (panel.HasDoorFrame)
                {
                    var key = string.Format("{0}:{1}", panel.X, panel.X + panel.Width);
                    if (!openings.ContainsKey(key))
                    {
                        openings.Add(key, CreateHorizontalDimension(panel.X, panel.X + panel.Width, document, DrawingSettings.DimensionTextEntrance));
                    }
                }
            }


            var allDims = openings.Values.ToList();
            allDims.Sort((d1, d2) => d1.DimLength.CompareTo(d2.DimLength));//put shortest first

            // A linked list lets each pass remove the dimensions it places while walking through
            // the remaining ones.
            var dimList = new LinkedList<vdDimension>(allDims);

            var currentColumn = new List<vdDimension>();

            int columnsFilled = 0;
            double linePosition = InitialDimensionStep;

            // An empty row always accepts the first remaining dimension, so each pass removes at
            // least one and the loop ends.
            while (dimList.Count > 0)
            {
                var current = dimList.First;
                while (current != null)
                {
                    if (DimensionCanFitInRow(current.Value, currentColumn))
                    {
                        // The next node is taken before the current one is removed, so the walk
                        // can continue.
                        var toRemove = current;
                        current = current.Next;
                        currentColumn.Add(toRemove.Value);
                        dimList.Remove(toRemove);
                    }
                    else
                    {
                        current = current.Next;
                    }
                }

                foreach (var c in currentColumn)
                {
                    // dp1 refers to the dimension's own point, so setting its y lifts DefPoint1 to
                    // the top of the elevation along with DefPoint2.
                    var dp1 = c.DefPoint1;
                    var dp2y = c.DefPoint2.y = topYOfElevation;
                    dp1.y = dp2y;
                    c.LinePosition = new gPoint(0, topYOfElevation + linePosition);
                    c.TextPosition.y = c.LinePosition.y;
                    dimensionsToBeDrawn.Add(c);
                }

                currentColumn.Clear();
                columnsFilled++;
                // The first row sits at InitialDimensionStep. Later rows sit 12 units apart (1.5
                // times the spacing), counted from TopDimensionYPosition: 12, then 24, then 36.
                linePosition = TopDimensionYPosition + (DimensionStepSpacing * 1.5 * columnsFilled);
            }

            dimensionsToBeDrawn.Reverse();
            foreach (var dim in dimensionsToBeDrawn)
            {
                document.Model.Entities.Add(dim);
            }
            // Leaves the counter past the last row, so the frame width dimension goes above all of
            // them. Two rows move it from 12 to 36.
            TopDimensionYPosition += DimensionStepSpacing * 1.5 * columnsFilled;
        }

        /// <summary>
        /// Builds an unplaced horizontal dimension between two X values at y = 0, with its text
        /// centred above; null text becomes "&lt;&gt;". The label is set only when
        /// DrawDimensionLabels is on, and is centred vertically when it runs over more than one
        /// line.
        /// </summary>
        private vdDimension CreateHorizontalDimension(double leftX, double rightX, vdDocument document, string dimensionText)
        {
            if (dimensionText == null)
            {
                dimensionText = "<>";
            }

            var dim = new vdDimension(document);
            dim.dimType = VdConstDimType.vdDimTypeAligned;
            dim.DefPoint1 = new gPoint(leftX, 0);
            dim.DefPoint2 = new gPoint(rightX, 0);
            dim.UsingDefaultTextPosition = false;
            dim.TextPosition = new gPoint((leftX + rightX) / 2, 0);
            dim.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustAbove;

            if (DrawingSettings.DrawDimensionLabels)
            {
                dim.dimText = dimensionText;
                if (dimensionText.Contains("\\P") || dimensionText.Contains("\\X"))
                {
                    dim.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                }
            }

            return dim;
        }

        /// <summary>
        /// Tests the new span against each dimension already in the row. Rows are filled shortest
        /// first, so c is never shorter than any d. The three cases (c contains d, c overlaps d's
        /// right end, c overlaps d's left end) therefore cover every overlap. Spans that only touch
        /// at an end fit: for c = 30-60 and d = 0-30 no case holds.
        /// </summary>
        bool DimensionCanFitInRow(vdDimension c, List<vdDimension> currentColumn)
        {
            var cLeft = c.DefPoint1.x;
            var cRight = c.DefPoint2.x;

            return !currentColumn.Any(d =>
            {
                var dLeft = d.DefPoint1.x;
                var dRight = d.DefPoint2.x;
                if ((cLeft < dLeft && cRight > dRight) ||
                    (cRight >= dRight && cLeft >= dLeft && cLeft < dRight) ||
                    (cLeft <= dLeft && cRight > dLeft && cRight <= dRight))
                {
                    return true;
                }
                return false;
            });

        }

        /// <summary>
        /// Vertical dimension from lowestPoint to highestPoint on the current left line, labelled
        /// with the frame text.
        /// </summary>
        vdDimension DrawElevationHeightDimension(vdDocument document, Elevation elevation, double tallestArchHeight, List<vdDimension> leftDimensions, double lowestPoint, double highestPoint)
        {
            var dimension = new vdDimension(document);
            dimension.dimType = VdConstDimType.vdDimTypeAligned;
            dimension.Rotation = -Math.PI / 2;
            dimension.DefPoint1 = new gPoint(0, lowestPoint);
            dimension.DefPoint2 = new gPoint(0, highestPoint);
            dimension.LinePosition = new gPoint(0 - LeftDimensionXPosition * DimensionScaleX, 0);
            if (DrawingSettings.DrawDimensionLabels)
            {
                dimension.dimText = DrawingSettings.DimensionTextFrame;
                if (dimension.dimText.Contains("\\P") || dimension.dimText.Contains("\\X"))
                {
                    dimension.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                }
            }
            return dimension;
        }

        /// <summary>
        /// Packs vertical daylight dimensions into columns left of the elevation, the same way the
        /// top rows are packed. Spans are made unique by top:bottom, sorted by height then panel
        /// number, and each pass takes every span that does not overlap one already in the column.
        /// LeftDimensionXPosition ends at the next free column, 12 plus 12 per column, so 36 after
        /// two columns.
        /// </summary>
        void DrawDaylightOpeningDimensions(vdDocument document, Elevation elevation, List<vdDimension> leftDimensions)
        {
            document.ActiveLayer = document.Layers.FindName("LayerDimsLft");
            document.ActiveDimStyle = document.DimStyles.FindName(DIMENSION_STYLE_NAME);

            var pnl = elevation.Metadata.Panels;

            var openingsByKey = new Dictionary<string, MetaOpening>();

            //Combine unique openings into a set
            foreach (var panel in pnl)
            {
                foreach (var daylightOpning in panel.Openings)
                {
                    // Openings with the same top and bottom are kept once, taken from whichever
                    // panel is reached first.
                    var key = daylightOpning.DaylightTop.ToString() + ":" + daylightOpning.DaylightBottom.ToString();

                    if (!openingsByKey.ContainsKey(key))
                    {
                        openingsByKey.Add(key, daylightOpning);
                    }
                }
            }

            // After this sort the shortest openings come first, which the overlap test in
            // DimensionCanFitInColumn relies on.
            var allDimDaylightOpenings = openingsByKey.Values.ToList();

            // Sort by opening height, then by panel number.
            allDimDaylightOpenings.Sort((d1, d2) =>
            {
                int result = d1.DaylightHeight.CompareTo(d2.DaylightHeight);
                if (result == 0)
                {
                    result = d1.PanelNumber.CompareTo(d2.PanelNumber);
                }

                return result;
            });

            var dimList = new LinkedList<MetaOpening>(allDimDaylightOpenings);

            var currentColumn = new List<MetaOpening>();

            int columnsFilled = 0;
            double linePosition = InitialDimensionStep;

            while (dimList.Count > 0)
            {
                var current = dimList.First;
                while (current != null)
                {
                    if (DimensionCanFitInColumn(current.Value, currentColumn))
                    {
                        var toRemove = current;
                        current = current.Next;
                        currentColumn.Add(toRemove.Value);
                        dimList.Remove(toRemove);
                    }
                    else
                    {
                        current = current.Next;
                    }
                }

                // Fail safe to avoid infinite loops for if this someday draws a dim that doesn't actually fit validate its dimension
                if (currentColumn.Count == 0)
                {
                    break;
                }

                foreach (var currentDimension in currentColumn)
                {
                    // Zero-height openings get no dimension but still occupy the column they were
                    // packed into.
                    if (currentDimension.DaylightBottom == currentDimension.DaylightTop) continue;

                    var dimension = CreateDimensionForVerticalDaylight(document, currentDimension, linePosition);
                    leftDimensions.Add(dimension);
                }

                //remember to clear the column so we can start from the top.
                currentColumn.Clear();
                columnsFilled++;
                linePosition = InitialDimensionStep + (DimensionStepSpacing * 1.5 * columnsFilled);
            }

            // Records the next free column for the frame and jamb dimensions that follow.
            LeftDimensionXPosition = linePosition;
        }

        /// <summary>
        /// Vertical dimension for one opening, placed distanceFromLeftJamb to the left of x = 0,
        /// with its text at the opening's mid height on the line.
        /// </summary>
        private vdDimension CreateDimensionForVerticalDaylight(vdDocument document, MetaOpening opening, double distanceFromLeftJamb)
        {
            var dimension = new vdDimension(document);
            dimension.dimType = VdConstDimType.vdDimTypeAligned;
            dimension.Rotation = -Math.PI / 2;
            dimension.DefPoint1 = new gPoint(0, opening.DaylightBottom);
            dimension.DefPoint2 = new gPoint(0, opening.DaylightTop);
            if (DrawingSettings.DrawDimensionLabels)
            {
                dimension.dimText = DrawingSettings.DimensionTextDaylightOpening;
                if (dimension.dimText.Contains("\\P") || dimension.dimText.Contains("\\X"))
                {
                    dimension.TextVerJust = VdConstDimTextVerJust.vdDimTextVerJustCenter;
                }
            }
            dimension.LinePosition = new gPoint(-distanceFromLeftJamb * DimensionScaleX, 0);
            dimension.UsingDefaultTextPosition = false;
            dimension.TextPosition = new gPoint(dimension.LinePosition.x, (opening.DaylightTop + opening.DaylightBottom) / 2);
            return dimension;
        }

        /// <summary>
        /// Uses the same overlap rule as the rows, in Y. Columns are filled shortest first, so only
        /// c containing d, or c overlapping one of d's ends, needs checking. Touching spans fit.
        /// </summary>
        bool DimensionCanFitInColumn(MetaOpening c, List<MetaOpening> currentColumn)
        {
            double cBottom = c.DaylightBottom;
            double cTop = c.DaylightTop;

            return !currentColumn.Any(d =>
            {
                var dBottom = d.DaylightBottom;
                var dTop = d.DaylightTop;
                if ((cBottom < dBottom && cTop > dTop) ||
                    (cTop >= dTop && cBottom >= dBottom && cBottom < dTop) ||
                    (cBottom <= dBottom && cTop > dBottom && cTop <= dTop))
                {
                    return true;
                }

                return false;
            });
        }


        /// <summary>
        /// Writes each lite's type code: its user-defined type, else the first letter of its glass
        /// type, else "?". Rectangular glass puts the code in the lite's top-left corner with a
        /// 6-unit margin when it fits, and centres it on any axis where it does not. Any unlisted
        /// part type, including null, throws with the lite's Id.
        /// </summary>
        void DrawGlassTypes(vdDocument document, Elevation elevation)
        {
            document.ActiveLayer = document.Layers.FindName("LayerGlassTypes");

            foreach (var lite in elevation.Lites)
            {
                string glassType = lite.UserDefinedType;
                double margin = 6;
                if (string.IsNullOrEmpty(lite.UserDefinedType))
                {
                    if (!string.IsNullOrEmpty(lite.GlassType))
                    {
                        glassType = lite.GlassType.Substring(0, 1);
                    }
                    else
                    {
                        glassType = "?";
                    }
                }

                //NOTE: There's a case where there are no PartTypes
                // so this doesn't necessarily work. 
                string partType = lite.PartType;
                switch (partType)
                {
                    case "panel glass":
                    case "wind glass":
                    case "door glass":
                    case "transom glass":
                        vdText text = new vdText(document);
                        text.TextString = glassType;
                        text.Height = g_pTxtDraw;
                        text.HorJustify = VdConstHorJust.vdhjLeft;
                        text.VerJustify = VdConstVerJust.vdvjCenter;
                        text.Label = lite.Label;
                        // The box is read before the insertion point is set; only its width and
                        // height are used.
                        var box = text.BoundingBox;
                        double textX, textY;
                        // A lite 40 wide with text 3 wide: 3 + 12 = 15 fits, so the text starts at
                        // LeftX + 6.
                        if (box.Width + margin * 2 <= lite.Width)
                        {
                            textX = lite.LeftX + margin;//left justify
                        }
                        else
                        {
                            textX = lite.LeftX + lite.Width / 2;//center justify
                            text.HorJustify = VdConstHorJust.vdhjCenter;//center justify
                        }

                        if (box.Height + margin * 2 <= lite.Height)
                        {
                            textY = lite.TopLeftY - margin;//top justify
                        }
                        else
                        {
                            textY = lite.TopLeftY - lite.Height / 2;//center justify
                        }

                        text.InsertionPoint = new gPoint(textX, textY);
                        document.Model.Entities.Add(text);
                        break;

                    // The arch glass type is centred at LeftX + 0.5, at TopLeftY plus the lite
                    // width less 8.
                    case "arch glass":
                        textX = lite.LeftX; //left justify for now - could center
                        vdText label = new vdText(document, glassType, new gPoint(textX + .5, lite.TopLeftY + lite.Width - 8), g_pTxtDraw);
                        label.HorJustify = VdConstHorJust.vdhjCenter;
                        label.VerJustify = VdConstVerJust.vdvjBaseLine;
                        document.Model.Entities.Add(label);
                        break;
                    default:
                        throw new System.Exception(string.Format("Invalid part type on lite with Id {0}", lite.Id));
                }
            }
        }

        /// <summary>
        /// Defines the "CalloutBelow" block: a line from y = 2 down to one diameter below the
        /// origin, a circle below that, and a label attribute at the circle's centre. With radius 3
        /// the line runs from 2 to -6 and the circle is centred at -9. The block is built afresh on
        /// every call and added with AddItem(..., true).
        /// </summary>
        void EnsureCalloutBelowBlockIsDefined(vdDocument document, double bubbleRadius)
        {
            var calloutDownBlock = new vdBlock(document, "CalloutBelow");
            var sharedBubbleDiameter = 2 * bubbleRadius;

            var vertLine = new vdLine(document, new gPoint(0, 2), new gPoint(0, -sharedBubbleDiameter));
            calloutDownBlock.Entities.Add(vertLine);

            var centerYOfBottomBubble = vertLine.EndPoint.y - bubbleRadius;
            var bottomBubble = new vdCircle(document, new gPoint(0, centerYOfBottomBubble), bubbleRadius);
            calloutDownBlock.Entities.Add(bottomBubble);

            //Create and add to block the text attribute
            vdAttribDef labelAttribute = new vdAttribDef(document);
            labelAttribute.InsertionPoint = new gPoint(0, centerYOfBottomBubble);
            labelAttribute.TagString = CalloutTagString;
            labelAttribute.Height = DrawingSettings.BubbleLabelSize;
            labelAttribute.HorJustify = VdConstHorJust.vdhjCenter;
            labelAttribute.VerJustify = VdConstVerJust.vdvjCenter;
            calloutDownBlock.Entities.Add(labelAttribute);

            document.Blocks.AddItem(calloutDownBlock, true);
        }

        /// <summary>
        /// "CalloutAbove" mirrors the below block: the line runs from -2 up to one diameter, with
        /// the circle centred one radius higher (9 for radius 3).
        /// </summary>
        void EnsureCalloutAboveBlockIsDefined(vdDocument document, double bubbleRadius)
        {
            var calloutUpBlock = new vdBlock(document, "CalloutAbove");
            var sharedBubbleDiameter = 2 * bubbleRadius;

            var vertLine = new vdLine(document, new gPoint(0, -2), new gPoint(0, sharedBubbleDiameter));
            calloutUpBlock.Entities.Add(vertLine);

            var centerYOfBottomBubble = vertLine.EndPoint.y + bubbleRadius;
            var bottomBubble = new vdCircle(document, new gPoint(0, centerYOfBottomBubble), bubbleRadius);
            calloutUpBlock.Entities.Add(bottomBubble);

            //Create and add to block the text attribute
            vdAttribDef labelAttribute = new vdAttribDef(document);
            labelAttribute.InsertionPoint = new gPoint(0, centerYOfBottomBubble);
            labelAttribute.TagString = CalloutTagString;
            labelAttribute.Height = DrawingSettings.BubbleLabelSize;
            labelAttribute.HorJustify = VdConstHorJust.vdhjCenter;
            labelAttribute.VerJustify = VdConstVerJust.vdvjCenter;
            calloutUpBlock.Entities.Add(labelAttribute);

            document.Blocks.AddItem(calloutUpBlock, true);
        }

        /// <summary>
        /// "CalloutRight" lies along X: the line runs from -2 to one diameter, with the circle
        /// centred one radius further right.
        /// </summary>
        void EnsureCalloutRightBlockIsDefined(vdDocument document, double bubbleRadius)
        {
            var calloutRightBlock = new vdBlock(document, "CalloutRight");
            var sharedBubbleDiameter = 2 * bubbleRadius;

            var horizLine = new vdLine(document, new gPoint(-2, 0), new gPoint(sharedBubbleDiameter, 0));
            calloutRightBlock.Entities.Add(horizLine);

            var centerXOfBottomBubble = horizLine.EndPoint.x + bubbleRadius;
            var bottomBubble = new vdCircle(document, new gPoint(centerXOfBottomBubble, 0), bubbleRadius);
            calloutRightBlock.Entities.Add(bottomBubble);

            //Create and add to block the text attribute
            vdAttribDef labelAttribute = new vdAttribDef(document);
            labelAttribute.InsertionPoint = new gPoint(centerXOfBottomBubble, 0);
            labelAttribute.TagString = CalloutTagString;
            labelAttribute.Height = DrawingSettings.BubbleLabelSize;
            labelAttribute.HorJustify = VdConstHorJust.vdhjCenter;
            labelAttribute.VerJustify = VdConstVerJust.vdvjCenter;
            calloutRightBlock.Entities.Add(labelAttribute);

            document.Blocks.AddItem(calloutRightBlock, true);
        }

        /// <summary>
        /// "CalloutLeft" mirrors the right block into negative X.
        /// </summary>
        void EnsureCalloutLeftBlockIsDefined(vdDocument document, double bubbleRadius)
        {
            var calloutLeftBlock = new vdBlock(document, "CalloutLeft");
            var sharedBubbleDiameter = 2 * bubbleRadius;

            var horizLine = new vdLine(document, new gPoint(2, 0), new gPoint(-sharedBubbleDiameter, 0));
            calloutLeftBlock.Entities.Add(horizLine);

            var centerXOfBottomBubble = horizLine.EndPoint.x - bubbleRadius;
            var bottomBubble = new vdCircle(document, new gPoint(centerXOfBottomBubble, 0), bubbleRadius);
            calloutLeftBlock.Entities.Add(bottomBubble);

            //Create and add to block the text attribute
            vdAttribDef labelAttribute = new vdAttribDef(document);
            labelAttribute.InsertionPoint = new gPoint(centerXOfBottomBubble, 0);
            labelAttribute.TagString = CalloutTagString;
            labelAttribute.Height = DrawingSettings.BubbleLabelSize;
            labelAttribute.HorJustify = VdConstHorJust.vdhjCenter;
            labelAttribute.VerJustify = VdConstVerJust.vdvjCenter;
            calloutLeftBlock.Entities.Add(labelAttribute);

            document.Blocks.AddItem(calloutLeftBlock, true);
        }

        /// <summary>
        /// Inserts a callout block at the given point. Blank labels are skipped. sSide must be
        /// Below, Above, Left or Right to match a defined block name. CreateDefaultAttributes runs
        /// before SetAttribValue looks the tag up.
        /// </summary>
        void InsertDetailCallout(double x, double y, string sSide, string sLabel, vdDocument document)
        {
            sLabel = sLabel.Trim();

            if (sLabel == string.Empty)
            {
                return;
            }

            vdBlock block = null;
            block = document.Blocks.FindName("Callout" + sSide);

            var insert = new vdInsert(document, block, new gPoint(x, y), 0.0, 1, 1, 1);
            insert.CreateDefaultAttributes();
            insert.SetAttribValue(CalloutTagString, sLabel);
            document.Model.Entities.Add(insert);
        }

        /// <summary>
        /// Places detail callout bubbles for frame and door members that have a detail label. Cuts
        /// are grouped by exact, untrimmed part type, and for each type the middle cut is chosen
        /// after sorting by X or height. Vertical members use FindBubblePositionInVerticalColumn to
        /// steer clear of horizontals. Door callouts use the first door frame and the door in its
        /// panel, and stop early if either is missing.
        /// </summary>
        public void DrawDetailCallouts(vdDocument document, Elevation elevation)
        {
            var frame = elevation.Frame;
            vdLayer layer = document.ActiveLayer;
            document.ActiveLayer = document.Layers.FindName("LayerBubbles");

            // A bubble size of 0 falls back to a radius of 3.
            var bubbleRadius = this.DrawingSettings.BubbleSize == 0 ? 3 : this.DrawingSettings.BubbleSize;
            
            // All four blocks are defined before any callout is inserted, since
            // InsertDetailCallout looks them up by name.
            EnsureCalloutBelowBlockIsDefined(document, bubbleRadius);
            EnsureCalloutAboveBlockIsDefined(document, bubbleRadius);
            EnsureCalloutLeftBlockIsDefined(document, bubbleRadius);
            EnsureCalloutRightBlockIsDefined(document, bubbleRadius);


            List<AssemblyCut> allCuts = new List<AssemblyCut>();
            foreach (var item in elevation.AssemblyCuts)
            {
                allCuts.Add(item);
            }

            var cutsByPart = allCuts.GroupBy(cut => cut.PartType)
                .ToDictionary(group => group.Key, group => group);

            if (cutsByPart.ContainsKey("Head") && !string.IsNullOrEmpty(frame.HeadDetailLabel))
            {
                var headCuts = cutsByPart["Head"].OrderBy(cut => cut.LeftX).ToList();
                // The middle index is floor(count / 2): 3 cuts pick the second, 4 pick the third.
                var middleHeadCut = headCuts[Convert.ToInt32(Math.Floor(headCuts.Count / 2.0))];
                // Head bubbles hang below the head a third of the way along the cut. Sill bubbles
                // sit above the sill's bottom edge, two thirds of the way along.
                InsertDetailCallout(middleHeadCut.LeftX + middleHeadCut.LengthX / 3, middleHeadCut.TopLeftY, "Below",
                    frame.HeadDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("Sill") && !string.IsNullOrEmpty(frame.SillDetailLabel))
            {
                var sillCuts = cutsByPart["Sill"].OrderBy(cut => cut.LeftX).ToList();
                var middleSillCut = sillCuts[Convert.ToInt32(Math.Floor(sillCuts.Count / 2.0))];
                InsertDetailCallout(middleSillCut.LeftX + middleSillCut.LengthX * 2 / 3, middleSillCut.TopLeftY - middleSillCut.Profile,
                    "Above", frame.SillDetailLabel, document);
            }

            // Horizontals are sorted by height, so the middle one by elevation is chosen.
            if (cutsByPart.ContainsKey("Horizontal") && !string.IsNullOrEmpty(frame.HorizontalDetailLabel))
            {
                var horCuts = cutsByPart["Horizontal"].OrderBy(cut => cut.TopLeftY).ToList();
                var middleHorCut = horCuts[Convert.ToInt32(Math.Floor(horCuts.Count / 2.0))];
                InsertDetailCallout(middleHorCut.LeftX + middleHorCut.LengthX / 3, middleHorCut.TopLeftY, "Below",
                    frame.HorizontalDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("Horizontal 2") && !string.IsNullOrEmpty(frame.Horizontal2DetailLabel))
            {
                var horCuts = cutsByPart["Horizontal 2"].OrderBy(cut => cut.TopLeftY).ToList();
                var middleHorCut = horCuts[Convert.ToInt32(Math.Floor(horCuts.Count / 2.0))];
                InsertDetailCallout(middleHorCut.LeftX + middleHorCut.LengthX / 3, middleHorCut.TopLeftY, "Below",
                    frame.Horizontal2DetailLabel, document);
            }

            List<MetaVertical> verticals = new List<MetaVertical>();
            foreach (var item in elevation.Metadata.Verticals)
            {
                verticals.Add(item);
            }

            // Wall jamb bubbles use the first or last vertical, checked against the first or last
            // panel's horizontals. The right one sits on the jamb's outer face and points left.
            if (cutsByPart.ContainsKey("WJamb Left") && !string.IsNullOrEmpty(frame.LeftWallJambDetailLabel))
            {
                var wjambLVert = verticals.First();
                double bubblePosition = FindBubblePositionInVerticalColumn(wjambLVert, elevation.Metadata.Panels[0], bubbleRadius);
                InsertDetailCallout(wjambLVert.X, bubblePosition, "Right", frame.LeftWallJambDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("WJamb Right") && !string.IsNullOrEmpty(frame.RightWallJambDetailLabel))
            {
                var wjambRVert = verticals.Last();
                double bubblePosition = FindBubblePositionInVerticalColumn(wjambRVert, elevation.Metadata.Panels[elevation.Metadata.Panels.Count - 1], bubbleRadius);
                InsertDetailCallout(wjambRVert.X + wjambRVert.Profile, bubblePosition, "Left", frame.RightWallJambDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("Vertical") && !string.IsNullOrEmpty(frame.VerticalDetailLabel))
            {
                var verticalCuts = cutsByPart["Vertical"].OrderBy(cut => cut.TopLeftY).ToList();
                var middleVerticalCut = verticalCuts[Convert.ToInt32(Math.Floor(verticalCuts.Count / 2.0))];
                // The vertical is matched by exact X to the cut's left edge.
                var middleVert = verticals.Find(v => v.X == middleVerticalCut.LeftX);
                double bubblePosition = FindBubblePositionInVerticalColumn(middleVert, elevation.Metadata.Panels[elevation.Metadata.Panels.Count - 1], bubbleRadius);
                InsertDetailCallout(middleVerticalCut.LeftX, bubblePosition, "Right", frame.VerticalDetailLabel, document);
            }

            var firstDoorFrame = elevation.DoorFrames.Values.FirstOrDefault();
            if (firstDoorFrame == null)
            {
                return;
            }

            if (cutsByPart.ContainsKey("Door Head") & !string.IsNullOrEmpty(firstDoorFrame.HeadDetailLabel))
            {
                var doorHeadCuts = cutsByPart["Door Head"].OrderBy(cut => cut.LeftX).ToList();
                var middleDoorHeadCut = doorHeadCuts[Convert.ToInt32(Math.Floor(doorHeadCuts.Count / 2.0))];
                InsertDetailCallout(middleDoorHeadCut.LeftX + middleDoorHeadCut.LengthX / 3, middleDoorHeadCut.TopLeftY,
                    "Below", firstDoorFrame.HeadDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("DoorJambL") && !string.IsNullOrEmpty(firstDoorFrame.LeftJambDetailLabel))
            {
                var doorLeftJambCuts = cutsByPart["DoorJambL"].OrderBy(cut => cut.LeftX).ToList();
                var leftDoorJambCut = doorLeftJambCuts[Convert.ToInt32(Math.Floor(doorLeftJambCuts.Count / 2.0))];
                // A door jamb found among the verticals is checked against the panel to its right
                // (left jamb) or the panel to its left (right jamb). Otherwise the bubble goes at
                // the cut's mid height.
                int indexOfJamb = verticals.FindIndex(v => v.X == leftDoorJambCut.LeftX);
                if (indexOfJamb != -1)
                {
                    var jamb = verticals[indexOfJamb];
                    double bubblePosition = FindBubblePositionInVerticalColumn(jamb, elevation.Metadata.Panels[indexOfJamb], bubbleRadius);
                    InsertDetailCallout(jamb.X, bubblePosition, "Right", firstDoorFrame.LeftJambDetailLabel, document);
                }
                else
                {
                    InsertDetailCallout(leftDoorJambCut.LeftX, leftDoorJambCut.TopLeftY - leftDoorJambCut.LengthY * 0.5, "Right", firstDoorFrame.LeftJambDetailLabel, document);
                }
            }

            if (cutsByPart.ContainsKey("DoorJambR") && !string.IsNullOrEmpty(firstDoorFrame.RightJambDetailLabel))
            {
                var doorRightJambCuts = cutsByPart["DoorJambR"].OrderBy(cut => cut.LeftX).ToList();
                var rightDoorJambCut = doorRightJambCuts[Convert.ToInt32(Math.Floor(doorRightJambCuts.Count / 2.0))];
                int indexOfJamb = verticals.FindIndex(v => v.X == rightDoorJambCut.LeftX);
                if (indexOfJamb != -1)
                {
                    var jamb = verticals[indexOfJamb];
                    double bubblePosition = FindBubblePositionInVerticalColumn(jamb, elevation.Metadata.Panels[indexOfJamb - 1], bubbleRadius);
                    InsertDetailCallout(jamb.X, bubblePosition, "Right", firstDoorFrame.RightJambDetailLabel, document);
                }
                else
                {
                    // An unmatched right jamb's bubble sits on the cut's right edge and points
                    // left.
                    InsertDetailCallout(rightDoorJambCut.LeftX + rightDoorJambCut.LengthX, rightDoorJambCut.TopLeftY - rightDoorJambCut.LengthY * 0.5, "Left", firstDoorFrame.RightJambDetailLabel, document);
                }
            }

            // Door rail callouts need a door keyed by the frame's panel number.
            if (!elevation.Doors.ContainsKey(firstDoorFrame.Panel))
            {
                return;
            }

            var firstDoor = elevation.Doors[firstDoorFrame.Panel];

            if (cutsByPart.ContainsKey("Door Top Rail") & !string.IsNullOrEmpty(firstDoor.TopRailDetailLabel))
            {
                var topRailCuts = cutsByPart["Door Top Rail"].OrderBy(cut => cut.LeftX).ToList();
                var middleTopRailCut = topRailCuts[Convert.ToInt32(Math.Floor(topRailCuts.Count / 2.0))];
                // The top rail bubble is shifted a further 2.5 radii to the right of the one-third
                // point.
                InsertDetailCallout(middleTopRailCut.LeftX + middleTopRailCut.LengthX / 3 + 2.5 * bubbleRadius, middleTopRailCut.TopLeftY,
                    "Below", firstDoor.TopRailDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("Door Mid Rail") & !string.IsNullOrEmpty(firstDoor.MidRailDetailLabel))
            {
                var midRailCuts = cutsByPart["Door Mid Rail"].OrderBy(cut => cut.LeftX).ToList();
                var middleMidRailCut = midRailCuts[Convert.ToInt32(Math.Floor(midRailCuts.Count / 2.0))];
                double offset = middleMidRailCut.TopLeftY;
                InsertDetailCallout(middleMidRailCut.LeftX + middleMidRailCut.LengthX / 3, offset,
                    "Below", firstDoor.MidRailDetailLabel, document);
            }

            if (cutsByPart.ContainsKey("Door Bottom Rail") & !string.IsNullOrEmpty(firstDoor.BottomRailDetailLabel))
            {
                var botRailCuts = cutsByPart["Door Bottom Rail"].OrderBy(cut => cut.LeftX).ToList();
                var middleBottomRailCut = botRailCuts[Convert.ToInt32(Math.Floor(botRailCuts.Count / 2.0))];
                InsertDetailCallout(middleBottomRailCut.LeftX + middleBottomRailCut.LengthX * 2 / 3, middleBottomRailCut.TopLeftY - middleBottomRailCut.Profile,
                    "Above", firstDoor.BottomRailDetailLabel, document);
            }

            document.ActiveLayer = layer; //restore the previous layer
        }

        /// <summary>
        /// Starts at the jamb's mid height. When the panel has more than two horizontals, it moves
        /// the bubble off the first horizontal it overlaps: two radii below it if that horizontal
        /// is last in the list, otherwise two radii above. A jamb from 0 to 100 with radius 3 gives
        /// 50; a horizontal at 49 with profile 2 overlaps 47-53, so the bubble moves to 55.
        /// </summary>
        double FindBubblePositionInVerticalColumn(MetaVertical jamb, MetaPanel panel, double bubbleRadius, double position = 0.5)
        {
            double yPos = jamb.Y + (jamb.TopLeftY - jamb.Y) / 2;

            double bubbleTop = yPos + bubbleRadius;
            double bubbleBottom = yPos - bubbleRadius;

            MetaHorizontal collidableHorizontal = null;
            // With two or fewer horizontals, the mid-height position is returned without any
            // collision check.
            if (panel.GlassHorizontals.Count <= 2)
            {
                return yPos;
            }

            foreach (var h in panel.GlassHorizontals)
            {
                if (BubbleCollidesWithHorizontal(bubbleBottom, bubbleTop, h))
                {
                    collidableHorizontal = h;
                    break;
                }
            }

            if (collidableHorizontal == null)
                return yPos;

            if (collidableHorizontal.Equals(panel.GlassHorizontals[panel.GlassHorizontals.Count - 1]))
            {
                return collidableHorizontal.Y - (bubbleRadius * 2);
            }
            else
            {
                return collidableHorizontal.Y + (bubbleRadius * 2);
            }
        }

        /// <summary>
        /// Tests the bubble's span for overlap with the horizontal's band, from Y to Y + Profile.
        /// The comparisons are strict, so a bubble that only touches the band's edge does not
        /// collide.
        /// </summary>
        bool BubbleCollidesWithHorizontal(double bubbleBottom, double bubbleTop, MetaHorizontal horizontal)
        {
            double hTop = horizontal.Y + horizontal.Profile;
            double hBottom = horizontal.Y;

            if ((bubbleTop > hBottom & bubbleTop < hTop)
                || (bubbleBottom > hBottom & bubbleBottom < hTop)
                || (bubbleBottom < hBottom & bubbleTop > hTop))
            {
                return true;
            }

            return false;
        }

        class VerticalDaylight
        {
            public VerticalDaylight()
            {

            }

            public VerticalDaylight(double bottom, double top, int panelNumber)
            {
                Bottom = bottom;
                Top = top;
                PanelNumber = panelNumber;
            }

            public double Top { get; set; }
            public double Bottom { get; set; }
            public int PanelNumber { get; set; }

            public double Height
            {
                get
                {
                    return Top - Bottom;
                }
            }
        }


        double GetRightMostBulkheadHeight(Elevation elevation)
        {
            MetaPanel panel;
            double y = 0;
            for (int i = 1; i <= elevation.NumberOfPanels; i++)
            {
                panel = elevation.Metadata.Panels[elevation.NumberOfPanels - i];
                if (panel.Y > 0)
                {
                    y = panel.Y;
                    break;
                }
            }
            return y;
        }

        /// <summary>
        /// Lowest bottom Y among non-door panels, or 0 when every panel is a door. The sill
        /// receptor dimension starts here.
        /// </summary>
        double GetLowestPanelY(Elevation elevation)
        {
            bool firstPanel = false;
            double yPos = 0;
            for (int i = 0; i <= elevation.NumberOfPanels - 1; i++)
            {
                var panel = elevation.Metadata.Panels[i];
                if (!panel.HasDoorFrame)
                {
                    if (!firstPanel)
                    {
                        firstPanel = true;
                        yPos = panel.Y;
                    }
                    else
                    {
                        yPos = Math.Min(panel.Y, yPos);
                    }
                }
            }

            return yPos;
        }

        bool ElevationHasAPanelWithSubSill(Elevation elevation)
        {
            foreach (var panel in elevation.Metadata.Panels)
            {
                if (!panel.HasDoorFrame)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the bulkhead height shared by every non-door panel, ignoring door panels. A
        /// non-door panel without a bulkhead, or one whose height differs, gives 0, as does an
        /// elevation of only doors. Heights 12 and 12 plus a door give 12; heights 12 and 10 give
        /// 0.
        /// </summary>
        double GetAllPanelBulkheadHeight(List<MetaPanel> panels)
        {
            double bulkHeadHeight = 0;
            foreach (var panel in panels)
            {
                if (!panel.HasBulkhead && !panel.HasDoorFrame)
                {
                    return 0;
                }
                else if (!panel.HasDoorFrame)
                {
                    if (bulkHeadHeight == 0)
                    {
                        bulkHeadHeight = panel.Bulkhead;
                    }

                    if (bulkHeadHeight != panel.Bulkhead)
                    {
                        //panels do not all have the same bulkhead
                        return 0;
                    }
                }
            }

            return bulkHeadHeight;
        }

        double GetRightMostSillReceptorY(Elevation elevation)
        {
            double yPos = -1;
            foreach (MetaPanel panel in elevation.Metadata.Panels)
            {
                if (!panel.HasDoorFrame)
                {
                    yPos = panel.Y;
                    break;
                }
            }
            return yPos;
        }
    }
}
