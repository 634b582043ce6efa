/*
 * Turns an elevation's prepared metadata into a flat list of Eyeshot entities: framing outlines,
 * stops, receptors, glass with hatches and labels, notes, panel numbers, a description block and a
 * full set of dimensions. GenerateDrawing stores the unit flags, export flag and settings in
 * fields and sizes dimension text from the frame width. It then runs the draw steps in a fixed
 * order, each appending to one shared list. Dimensions are stacked in rows above, left and right
 * of the opening, using three cursor fields that DrawDimensions resets and each dimension step
 * moves outward, so the order of steps inside DrawDimensions decides which row each dimension
 * lands on. Every call overwrites these fields, so one instance should build only one drawing at a
 * time.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace FendeVio.Core.Drawing
{
    public class DrawingService
    {
        /// <summary>
        /// One height to be dimensioned up from the bottom on the right side. Height starts as a
        /// horizontal's Y and is later reduced by Offset, the subframe header profile of the
        /// entrance it starts in. IsOverallHeight has no setter; it marks the single top-of-frame
        /// entry added when the overall height setting is on.
        /// </summary>
        public class UniqueHorizontal
        {
            public UniqueHorizontal(double height, bool isEntrance, double offset, bool isOverallHeight = false)
            {
                Height = height;
                IsEntrance = isEntrance;
                Offset = offset;
                IsOverallHeight = isOverallHeight;
            }

            public double Height { get; set; }
            public double Offset { get; set; }
            public bool IsOverallHeight { get; }
            public bool IsEntrance { get; set; }
        }

        /// <summary>
        /// Block name kept with the other drawing names; the dimensions below use
        /// arrowheadType.ArrowTick instead.
        /// </summary>
        const string DIMENSION_ARROW_BLOCK_NAME = "DimensionSlash";
        const string STANDARD_DIMENSION_STYLE_NAME = "StandardDimStyle";
        /// <summary>
        /// Gap between the elevation edge and the start of extension lines. Added to
        /// INITIAL_DIMENSION_STEP it also sets the first row: 2 + 10 puts the first top row 12
        /// above the rough opening height and the first right row 12 past its width.
        /// </summary>
        const double GAP_BETWEEN_ELEVATION_AND_DIMENSIONS = 2;
        const double INITIAL_DIMENSION_STEP = 10;
        /// <summary>
        /// Distance between successive dimension rows. Each Increment*DimensionStep call moves its
        /// cursor by this amount, so rows sit at 12, 23, 34 ... from the edge.
        /// </summary>
        const double DIMENSION_STEP_SPACING = 11;
        const double ARROW_SIZE = 3;
        /// <summary>
        /// Both scale factors are 1, so the multiplications by them throughout the file leave
        /// coordinates unchanged.
        /// </summary>
        const double DimensionScaleX = 1;
        const double DimensionScaleY = 1;
        const int DIMENSION_PRECISION = 5;

        /// <summary>
        /// Recomputed from the frame width at the start of each GenerateDrawing call, then used by
        /// every LinearDim and every separate label text.
        /// </summary>
        double DIMENSION_TEXT_HEIGHT = 2.5;
        Font _font = new Font("Segoe UI", 8.25f);
        /// <summary>
        /// Planes the dimensions are built in. The top plane is the default XY plane; the left
        /// plane uses +Y as its X axis and -X as its Y axis, the right plane -Y and +X, so vertical
        /// dimensions run along the height. The separate label text is offset along the negative of
        /// each plane's Y axis, which is the elevation side for all three planes.
        /// </summary>
        readonly Plane TopDimensionPlane = new Plane();
        readonly Plane LeftDimensionPlane = new Plane(Point3D.Origin, new Vector3D(0, 1, 0), new Vector3D(-1, 0, 0));
        readonly Plane RightDimensionPlane = new Plane(Point3D.Origin, new Vector3D(0, -1, 0), new Vector3D(1, 0, 0));

        /// <summary>
        /// Row cursors for the next dimension. _leftDimensionX moves more negative, _topDimensionY
        /// and _rightDimensionX grow, each by DIMENSION_STEP_SPACING per step. DrawDimensions sets
        /// their starting values and the daylight methods jump them past all the rows they filled.
        /// </summary>
        private double _leftDimensionX;
        private double _topDimensionY;
        private double _rightDimensionX;
        /// <summary>
        /// _isFraction selects architectural units in DimensionFractionOrDecimalFormat; _isMetric
        /// adds the " mm" suffix and suppresses the inch mark.
        /// </summary>
        private bool _isMetric;
        private bool _isFraction;
        private RoamingDrawingSettings _settings;

        /// <summary>
        /// Builds the whole drawing. forExport is stored in drawingForExport and decides whether
        /// dimension labels are written into the dimension's text suffix or added as separate Text
        /// entities. Settings, units and fraction flags are kept in fields, which the draw steps
        /// read instead of taking them as parameters.
        /// </summary>
        public IList<Entity> GenerateDrawing(ElevationMetadata metadata, bool isMetric, bool isFraction, Job job, RoamingDrawingSettings settings, bool forExport =false)
        {

            _settings=  settings;
            _isMetric = isMetric;
            _isFraction = isFraction;
            drawingForExport = forExport;
            var entities = new List<Entity>();

            // Text grows 0.1 for every 50 units of frame width beyond 100. For example, a frame
            // width of 300 gives 2.5 + 0.1 × 4 = 2.9, and 1100 gives 4.5, which the cap below
            // lowers to 4. No lower limit is applied, so a 50-wide frame gets 2.4.
            DIMENSION_TEXT_HEIGHT = 2.5 + (0.1 * ((metadata.FrameWidth - 100) / 50));
            if (DIMENSION_TEXT_HEIGHT > 4)
            {
                DIMENSION_TEXT_HEIGHT = 4;
            }

            // Each step only appends, so this sequence is also the order of entities in the
            // result: notes first, glass last. DrawDimensions has to run before nothing else in
            // particular, but DrawJambHeight inside it looks at the LinearDim entities already
            // added by the earlier dimension steps.
            DrawNotes(entities, metadata, job);
            DrawRegions(entities, metadata);
            DrawStopsAndAdapters(entities, metadata);
            DrawOperableWindows(entities, metadata);

            DrawHeadReceptor(entities, metadata);
            DrawSillReceptor(entities, metadata);

            DrawFaceCovers(entities, metadata);
            DrawPressurePlate(entities, metadata);



            DrawVerticals(entities, metadata);
            DrawPanelHorizontalFragments(entities, metadata);
            DrawSubFramesAndDoorLeaves(entities, metadata);
            DrawDimensions(entities, metadata);
            DrawPanelNumbers(entities, metadata);
            AddFramingSystemDetails(entities, metadata, job);
            DrawGlass(entities, metadata, job);
            return entities;
        }

        /// <summary>
        /// The form the exporter, the image service and the screens call: fractions go with imperial
        /// units, and each assigned lite (outline and hatch) takes its glass type's colour when
        /// glassTypeColors holds one. includeSashes is the export form of the drawing (operable
        /// windows are always drawn whole here). The hand codes (handing) and the layers kept in an
        /// export (exportInvisibleLayers) are the layers' and labels' business, not this drawing's.
        /// </summary>
        public IList<Entity> GenerateDrawing(ElevationMetadata metadata, bool isMetric, Job job, RoamingDrawingSettings settings,
            Dictionary<string, Color> glassTypeColors, bool includeSashes = false, HandingConvention handing = HandingConvention.Legacy, bool exportInvisibleLayers = false)
        {
            // Fraction formatting is tied to imperial units in this form: a metric call yields
            // decimal millimetres and an imperial one architectural fractions. includeSashes is
            // passed through as forExport, so it also switches dimension labels to the suffix
            // form.
            var entities = GenerateDrawing(metadata, isMetric, !isMetric, job, settings, includeSashes);
            // DrawGlass puts both the outline and the hatch of an assigned lite on this layer with
            // the MetaLite as EntityData, so both are recoloured. A lite whose product has no
            // JobGlass entry, no glass type, or a type missing from glassTypeColors keeps its
            // layer colour.
            foreach (var entity in entities.Where(e => e.LayerName == "WBP_AssignedGlass" && e.EntityData is MetaLite))
            {
                var glassTypeId = metadata.JobGlass.FirstOrDefault(jg => jg.Id == ((MetaLite)entity.EntityData).ProductId)?.GlassTypeId;
                if (glassTypeColors != null && glassTypeId != null && glassTypeColors.TryGetValue(glassTypeId, out var color))
                {
                    entity.Color = color;
                    entity.ColorMethod = colorMethodType.byEntity;
                }
            }
            return entities;
        }

        /// <summary>
        /// Each operable window draws itself with the current settings; DrawGlass leaves out lites
        /// marked IsOperableWindow.
        /// </summary>
        private void DrawOperableWindows(List<Entity> entities, ElevationMetadata metadata)
        {
            foreach (var opWind in metadata.OperableWindows)
            {
                opWind.Draw(entities, _settings);
            }
        }

        /// <summary>
        /// Adds the elevation's text and leader annotations on WBP_Note. The elevation is matched
        /// by Id in the job; when none matches, or annotations are turned off, nothing is added.
        /// Annotations whose Note is null are skipped, and each entity keeps the annotation as
        /// EntityData so a selected entity leads back to it. IsRed chooses red, otherwise white,
        /// set per entity.
        /// </summary>
        private void DrawNotes(List<Entity> entities, ElevationMetadata metadata, Job job)
        {
            // early fail condition
            if (!_settings.ShowAnnotations)
            {
                return;
            }

            var job2 = job.Elevations.FirstOrDefault(e => e.Id == metadata.ElevationId);

            if (job2 != null)
            {
                foreach (var note in job2.Annotations)
                {
                    if (note is TextAnnotation textNote)
                    {
                        if (textNote.Note != null)
                        {
                            var fontSize = textNote.FontSize;
                            // Text notes are anchored at the annotation origin with baseline-left
                            // alignment, so the origin is the start of the first line.
                            var textEntity = new MultilineText(new Point3D(note.OriginX, note.OriginY), textNote.Note, 0, fontSize, fontSize + 1)
                            {
                                Color = textNote.IsRed == true ? Color.Red : Color.White,
                                ColorMethod = colorMethodType.byEntity,
                                Alignment = Text.alignmentType.BaselineLeft,
                                EntityData = note,
                                LayerName = "WBP_Note"
                            };
                            entities.Add(textEntity);
                        }
                    }
                    else if (note is LeaderAnnotation leaderNote)
                    {
                        if (leaderNote.Note != null)
                        {
                            // Leader points are placed at Z = 1. The side test looks only at the
                            // leader's last segment: when it points toward -X the text is aligned
                            // MiddleRight, so it ends at the origin and sits left of it; otherwise
                            // it is aligned MiddleLeft.
                            var points = leaderNote.LeaderPoints.Select((p) => new Point3D(p.Item1, p.Item2, 1)).ToArray();
                            Side wobblySide = GetSideOfLeaderWhereTextShouldBe(new LinearPath(points));
                            var fontSize = leaderNote.FontSize;
                            var textEntity = new MultilineText(new Point3D(note.OriginX, note.OriginY), leaderNote.Note, 0, fontSize, fontSize + 1)
                            {
                                Color = leaderNote.IsRed == true ? Color.Red : Color.White,
                                ColorMethod = colorMethodType.byEntity,
                                Alignment = wobblySide == Side.Left ? Text.alignmentType.MiddleRight : Text.alignmentType.MiddleLeft,
                                EntityData = note,
                                LayerName = "WBP_Note"
                            };

                            entities.Add(textEntity);

                            // The leader uses the same colour rule and points as the text, with
                            // ARROW_SIZE arrowheads.
                            var leaderEntity = new Leader(Plane.XY, points)
                            {
                                ColorMethod = colorMethodType.byEntity,
                                Color = leaderNote.IsRed == true ? Color.Red : Color.White,
                                LayerName = "WBP_Note",
                                LineWeight = 1,
                                ArrowheadSize = ARROW_SIZE,
                                EntityData = note,
                            };

                            entities.Add(leaderEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The error regions and circles are metadata's own entities and are added as they are, so
        /// the colours set here stay on those objects. Regions become a translucent pink (alpha
        /// 80); circles are IndianRed with line weight 2, both set per entity. Each caulk region
        /// becomes a small cross-hatch on WBP_Caulk that takes its colour from the layer.
        /// </summary>
        private void DrawRegions(List<Entity> entities, ElevationMetadata metadata)
        {
            for (var i = 0; i < metadata.ErrorRegion.Count; i++)
            {
                var error = metadata.ErrorRegion[i];
                error.Color = Color.FromArgb(80, 245, 40, 145);
                error.ColorMethod = colorMethodType.byEntity;
                entities.Add(error);
            }

            foreach (var error in metadata.ErrorCircles)
            {
                error.Color = Color.IndianRed;
                error.ColorMethod = colorMethodType.byEntity;
                error.LineWeight = 2.0f;
                error.LineWeightMethod = colorMethodType.byEntity;
                entities.Add(error);
            }

            if (metadata.CaulkRegions.Count > 0)
            {
                foreach (var caulk in metadata.CaulkRegions)
                {
                    var hatch = new Hatch("CrossHatchSmallPattern", caulk.ContourList, Plane.XY)
                    {
                        Color = Color.White,
                        LayerName = "WBP_Caulk",
                        ColorMethod = colorMethodType.byLayer,
                    };

                    entities.Add(hatch);
                }
            }
        }

        private void DrawPanelHorizontalFragments(List<Entity> entities, ElevationMetadata metadata)
        {
            // Back members go on WBP_Frame only when the system has neither face covers nor
            // pressure plates; with no framing system both tests are not true, so WBP_Frame is
            // used too. Otherwise they go on WBP_BackMember.
            var layerName = (metadata.FramingSystem?.HasFaceCovers != true && metadata.FramingSystem?.HasPressurePlates != true)
                ? "WBP_Frame"
                : "WBP_BackMember";

            // Distinct removes repeated entries when several panels list the same horizontal, so a
            // shared horizontal is drawn once, as far as the type's equality treats those entries
            // as equal.
            var horizontals = metadata.Panels
                .SelectMany((p) => p.Horizontals)
                .Distinct();

            foreach (var h in horizontals.ToList())
            {
                // Hidden backmember
                if (h.FragmentsAreConcealed)
                {
                    foreach (var fragment in h.BackMemberRevealedFragments)
                    {
                        var outline = fragment.Region.GetOutline();
                        var lines = new LinearPath(outline)
                        {
                            LayerName = layerName
                        };
                        // Alternate colouring wins: the excluded long dash is only applied to a
                        // horizontal that isn't alternated.
                        if (h.IsAlternated)
                        {
                            ApplyAlternateStyle(lines);
                        }
                        else if (h.IsExcluded)
                        {
                            ApplyExcludeStyle(lines);
                        }
                        entities.Add(lines);
                    }

                    foreach (var fragment in h.BackMemberFragments)
                    {
                        var outline = fragment.Region.GetOutline();
                        var lines = new LinearPath(outline)
                        {
                            LayerName = "WBP_HiddenFragments"
                        };

                        if (h.IsAlternated)
                        {
                            ApplyAlternateStyle(lines);
                        }
                        else if (h.IsExcluded)
                        {
                            ApplyExcludeStyle(lines);
                        }
                        entities.Add(lines);
                    }
                }
                else // Standard backmember
                {
                    foreach (var fragment in h.BackMemberFragments)
                    {
                        var outline = fragment.Region.GetOutline();
                        var lines = new LinearPath(outline)
                        {
                            LayerName = layerName
                        };
                        if (h.IsAlternated)
                        {
                            ApplyAlternateStyle(lines);
                        }
                        else if (h.IsExcluded)
                        {
                            ApplyExcludeStyle(lines);
                        }
                        entities.Add(lines);
                    }
                }
            }
        }

        /// <summary>
        /// Draws face cover outlines on WBP_FaceCovers: every fragment of every run in each
        /// horizontal row, then each vertical's fragments. It returns at once when there is no
        /// framing system or the system has no face covers. SSG verticals are skipped. A vertical
        /// that is both excluded and alternated gets both the dash and the orange-red colour.
        /// </summary>
        private void DrawFaceCovers(List<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.FramingSystem == null)
                return;

            if (!metadata.FramingSystem.HasFaceCovers)
                return;

            // front bore could have both face covers and a pressure plate
            foreach (var horizRow in metadata.HorizontalRows)
            {
                foreach (var faceCoverRun in horizRow.FaceCoverRuns)
                {
                    foreach (var fragment in faceCoverRun.Fragments)
                    {
                        var outline = fragment.Region.GetOutline();
                        var lines = new LinearPath(outline)
                        {
                            LayerName = "WBP_FaceCovers"
                        };

                        entities.Add(lines);
                    }
                }
            }

            foreach (var vertical in metadata.Verticals)
            {
                // ssgs use part number WO_FacecoverFrontInsulated with assembly type FacecoverFrontInsulated when normally would use WO_BondedFacecoverFrontInsulated
                // ssg pricing is based on each component as if it were assembly type BondedFacecoverFrontInsulated
                // SSG verticals will just share 1 color
                if (vertical.Assembly is FramingSystemComponent framingSystemComponentV && framingSystemComponentV.IsSsg)
                {
                    continue;
                }

                foreach (var fragment in vertical.FaceCoverFragments)
                {
                    var outline = fragment.Region.GetOutline();
                    var lines = new LinearPath(outline)
                    {
                        LayerName = "WBP_FaceCovers",
                    };
                    if (vertical.IsExcluded)
                    {
                        ApplyExcludeStyle(lines);
                    }
                    if (vertical.IsAlternated)
                    {
                        ApplyAlternateStyle(lines);
                        ApplyAlternateStyle(lines);
                    }

                    entities.Add(lines);
                }
            }
        }

        /// <summary>
        /// Same pattern as DrawFaceCovers for pressure plates on WBP_PressurePlates: the horizontal
        /// rows' plate runs, then non-SSG vertical fragments. It returns when there is no framing
        /// system or no pressure plates, and a vertical can carry both the excluded and alternated
        /// styles.
        /// </summary>
        private void DrawPressurePlate(List<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.FramingSystem == null)
                return;

            if (!metadata.FramingSystem.HasPressurePlates)
                return;

            // front bore could have both face covers and a pressure plate
            foreach (var horizRow in metadata.HorizontalRows)
            {
                foreach (var presPlateRun in horizRow.PressurePlateRuns)
                {
                    foreach (var fragment in presPlateRun.Fragments)
                    {
                        var outline = fragment.Region.GetOutline();
                        var lines = new LinearPath(outline)
                        {
                            LayerName = "WBP_PressurePlates",
                        };

                        entities.Add(lines);
                    }
                }
            }

            foreach (var vertical in metadata.Verticals)
            {
                // ssgs use part number WO_FacecoverFrontInsulated with assembly type the same name when normally would use WO_BondedFacecoverFrontInsulated
                // ssg pricing is based on each component as if it were assembly type BondedFacecoverFrontInsulated
                // SSG verticals will just share 1 color
                if (vertical.Assembly is FramingSystemComponent framingSystemComponentV && framingSystemComponentV.IsSsg)
                {
                    continue;
                }

                foreach (var fragment in vertical.PressurePlateFragments)
                {
                    var outline = fragment.Region.GetOutline();
                    var lines = new LinearPath(outline)
                    {
                        LayerName = "WBP_PressurePlates",
                    };
                    if (vertical.IsExcluded)
                    {
                        ApplyExcludeStyle(lines);
                    }
                    if (vertical.IsAlternated)
                    {
                        ApplyAlternateStyle(lines);
                    }
                    entities.Add(lines);
                }
            }
        }

        /// <summary>
        /// Each entrance draws its own subframe and door leaf when present; the door leaf is passed
        /// itself as the second argument.
        /// </summary>
        private void DrawSubFramesAndDoorLeaves(IList<Entity> entities, ElevationMetadata metadata)
        {
            foreach (var entrance in metadata.Entrances)
            {
                entrance.MetaSubFrame?.Draw(entities);
                entrance.MetaDoorLeaf?.Draw(entities, entrance.MetaDoorLeaf);
            }
        }

        /// <summary>
        /// Draws every lite that isn't an operable window. The first three lite points give the
        /// anchor and a starting width and height; DrawIndividualGlass replaces width and height
        /// from the lite region, so the anchor x and y are what matter from here. ToDictionary
        /// throws if the job has two glass products or two glass types with the same Id.
        /// </summary>
        private void DrawGlass(IList<Entity> entities, ElevationMetadata metadata, Job job)
        {
            var glassLites = metadata.Lites.Where(l => !l.IsOperableWindow);
            var jobGlassProductsById = job.GlassProducts.ToDictionary(gp => gp.Id);
            var glassTypeNamesById = job.GetGlassTypes().ToDictionary(gt => gt.Id, gt => gt.GlassTypeName);

            foreach (var lite in glassLites)
            {
                var glassRegion = lite.LitePoints;
                DrawIndividualGlass(entities, metadata, lite, glassRegion[0].X, glassRegion[0].Y, glassRegion[1].DistanceTo(glassRegion[2]), glassRegion[0].DistanceTo(glassRegion[1]), glassTypeNamesById);
            }
        }


        /// <summary>
        /// Draws one lite. Nothing is drawn without a LiteRegion, or when the second list from
        /// GetTopBottomPoints is empty. A lite counts as assigned when a JobGlass entry matches its
        /// ProductId. Assigned lites go on WBP_AssignedGlass with a reflection mark, a type label
        /// and the product fill. Others go on WBP_Glass with the settings fill. The dimension and
        /// location labels follow the two "assigned lites only" settings.
        /// </summary>
        private void DrawIndividualGlass(IList<Entity> entities, ElevationMetadata metadata, MetaLite lite, double x, double y, double width, double height, Dictionary<string, string> glassTypeNamesById)
        {
            if (lite.LitePoints.Count == 0)
            {
                return;
            }

            LinearPath glassEntity = null;
            if (lite.LiteRegion != null)
            {
                var liteRegion = lite.LiteRegion;
                var topBottomPoints = liteRegion.GetTopBottomPoints();
                glassEntity = new LinearPath(liteRegion.GetOutline());
                if (topBottomPoints.Item2.Count == 0)
                {
                    return;
                }
                // Width is the distance between the first and last point of that list, and height
                // is the region's bounding-box height. A sloped lite therefore gets the length of
                // that edge as its width rather than its horizontal extent.
                width = topBottomPoints.Item2.First().DistanceTo(topBottomPoints.Item2.Last());
                height = liteRegion.BoxSize.Y;
            }
            else
            {
                return;
            }

            var getMatchingGlassType = metadata.JobGlass.FirstOrDefault(jg => jg.Id == lite.ProductId);
            var labelOffset = 2d;
            // The label centre includes the glass bites. For example, X 10, width 30 and bites of
            // 0.5 each side give 10 + (30 + 1) / 2 = 25.5.
            var labelX = lite.X + ((width + lite.LeftGlassBite + lite.RightGlassBite) / 2);
            var labelY = lite.Y + ((lite.Height + lite.BottomGlassBite + lite.TopGlassBite) / 2);
            glassEntity.EntityData = lite;

            // With the setting on, only assigned lites get the size label; otherwise every lite
            // does.
            if (_settings.ShowDimensionsForAssignedLitesOnly)
            {
                if (getMatchingGlassType != null)
                {
                    AddDimensionLabel(lite, labelX, labelY, labelOffset, entities, width, height);
                }
            }
            else
            {
                AddDimensionLabel(lite, labelX, labelY, labelOffset, entities, width, height);
            }

            if (_settings.ShowLocationForAssignedLitesOnly)
            {
                if (getMatchingGlassType != null)
                {
                    AddLocationLabel(lite, labelX, labelY, labelOffset, entities);
                }
            }
            else
            {
                AddLocationLabel(lite, labelX, labelY, labelOffset, entities);
            }

            if (getMatchingGlassType != null)
            {
                glassEntity.LayerName = "WBP_AssignedGlass";

                // Lites taller than 20 get the reflection mark centred across the lite at three
                // quarters of its height. Shorter ones get it at three quarters of the width,
                // level with the label centre.
                if (height > 20)
                {
                    var blockRef2 = new BlockReference(new Point3D(labelX, lite.Y + (double)lite.Height * 0.75), "ReflectionBlock", 0.0)
                    {
                        LayerName = "WBP_GlassReflection"
                    };
                    entities.Add(blockRef2);
                }
                else
                {
                    var blockRef2 = new BlockReference(new Point3D(lite.X + (double)lite.Width * 0.75, labelY), "ReflectionBlock", 0.0)
                    {
                        LayerName = "WBP_GlassReflection"
                    };
                    entities.Add(blockRef2);
                }

                var text_height = 3;

                // An unknown glass type shows "-". The label is ShowLabel when that is set,
                // otherwise the first character of the type name, so a type called "Tempered"
                // shows "T". A type name of length zero makes Substring throw.
                var typeNameForLite = glassTypeNamesById.Keys.Contains(getMatchingGlassType.GlassTypeId)
                    ? glassTypeNamesById[getMatchingGlassType.GlassTypeId]
                    : "-";

                var entryString = getMatchingGlassType.ShowLabel == string.Empty || getMatchingGlassType.ShowLabel == null
                    ? typeNameForLite.Substring(0, 1)
                    : getMatchingGlassType.ShowLabel;

                // The label sits just inside the top-left corner: 3 to the right of the left bite
                // and 3 below the top bite, measured from the x and y passed in by DrawGlass.
                var text = new Text(x + lite.LeftGlassBite + text_height, y + (double)lite.Height - lite.TopGlassBite - text_height, entryString, 3);

                text.Alignment = Text.alignmentType.BaselineLeft;
                text.LayerName = "WBP_AssignedGlassLabels";
                entities.Add(text);

                // The fill comes from the lite's product pattern, then the settings' pattern, then
                // NotAssigned, which PatternName turns into the settings' pattern again. An
                // "OUTLINE" result adds no hatch and leaves only the outline.
                var fill = lite.GlassProduct?.FillPattern ?? _settings?.GlassPattern ?? FillPatterns.NotAssigned;
                var hatchPatternName = PatternName(fill);
                if (hatchPatternName != "OUTLINE")
                {
                    var hatch = new Hatch(hatchPatternName, glassEntity, Plane.XY)
                    {
                        LayerName = "WBP_AssignedGlass",
                        EntityData = lite
                    };
                    entities.Add(hatch);
                }
            }
            else
            {
                // Unassigned lites ignore any product fill and use only the settings' pattern.
                var fill = _settings?.GlassPattern ?? FillPatterns.NotAssigned;
                var hatchPatternName = PatternName(fill);
                glassEntity.LayerName = "WBP_Glass";
                if (hatchPatternName != "OUTLINE")
                {
                    var hatch = new Hatch(hatchPatternName, glassEntity, Plane.XY)
                    {
                        LayerName = "WBP_Glass",
                        EntityData = lite
                    };
                    entities.Add(hatch);
                }
            }
            // The outline goes into the list after its hatch; both carry the lite as EntityData.
            entities.Add(glassEntity);
            if (_settings.ShowDimensionsForAssignedLitesOnly)
            {
                if (getMatchingGlassType != null)
                {
                    AddDimensionLabel(lite, labelX, labelY, labelOffset, entities, width, height);
                }
            }
            else
            {
                AddDimensionLabel(lite, labelX, labelY, labelOffset, entities, width, height);
            }

            if (_settings.ShowLocationForAssignedLitesOnly)
            {
                if (getMatchingGlassType != null)
                {
                    AddLocationLabel(lite, labelX, labelY, labelOffset, entities);
                }
            }
            else
            {
                AddLocationLabel(lite, labelX, labelY, labelOffset, entities);
            }
        }

        /// <summary>
        /// Places the size text 2.5 below the label centre, with its box starting at the lite's
        /// left edge. Non-rectangular lites, when ShowAllDimensionsForNonRectangularGlass is on,
        /// get per-side lengths. Regions with more than four vertices fall back to the plain width
        /// by height form, as do all other lites.
        /// </summary>
        private void AddDimensionLabel(MetaLite lite, double labelX, double labelY, double letterLength, IList<Entity> entities, double width, double height)
        {
            letterLength = 2.5 * 0.46;

            double entityHeight = 2.5;
            double frameMinY = labelY - entityHeight;
            double frameMinX = lite.X;
            
            if (lite.IsNonRectangular && _settings.ShowAllDimensionsForNonRectangularGlass)
            {
                if (lite.LiteRegion.Vertices.Count() > 4)
                {
                    WidthAndHeightDimensionLabel(width, height, entities, frameMinX, frameMinY);
                    return;
                }

                // Builds lines "L:" and "R:" for the left and right sides that exist. Then it adds
                // one "W:" line for a single bottom edge, or "B1:", "B2:" ... for several bottom
                // edges taken left to right by start X. With fractions each length goes through
                // Fract.MakeFraction; otherwise the raw double is printed.
                var glassDims = lite.NonRectangularGlassDimensions;
                string infoStr = "";
                var leftGlass = glassDims.FirstOrDefault(d => d.Side == Side.Left);
                if (leftGlass != null)
                {
                    infoStr += $"L: {(_isFraction ? Fract.MakeFraction(leftGlass.Length) : leftGlass.Length)} ";
                }
                var rightGlass = glassDims.FirstOrDefault(d => d.Side == Side.Right);
                if (rightGlass != null)
                {
                    infoStr += $"\r\nR: {(_isFraction ? Fract.MakeFraction(rightGlass.Length) : rightGlass.Length)} ";
                }
                var bottoms = glassDims.Where(d => d.Side == Side.Bottom).OrderBy(d => d.StartPointX);
                if (bottoms != null)
                {
                    if (bottoms.Count() == 1)
                    {
                        infoStr += $"\r\nW: {(_isFraction ? Fract.MakeFraction(bottoms.First().Length) : bottoms.First().Length)} ";
                    }
                    else
                    {
                        int i = 1;
                        foreach (var b in bottoms)
                        {
                            infoStr += ($"\r\nB{i}: {(_isFraction ? Fract.MakeFraction(b.Length) : b.Length)}");
                            i++;
                        }
                    }
                }

                var multiText = new MultilineText(frameMinX, labelY, infoStr, width, 2, 3)
                {
                    Wrap = true,
                    Alignment = Text.alignmentType.BaselineCenter,
                    LayerName = "WBP_GlassDimensions"
                };
                entities.Add(multiText);

                return;
            }
            WidthAndHeightDimensionLabel(width, height, entities, frameMinX, frameMinY);
        }

        /// <summary>
        /// Rounds both values to 4 decimals. Widths under 20 stack the values on three lines to fit
        /// the narrow text box: 18.5 by 40 gives "18.5", "X", "40" on separate lines. The text box
        /// is as wide as the rounded width and centred with BaselineCenter.
        /// </summary>
        private void WidthAndHeightDimensionLabel(double width, double height, IList<Entity> entities, double textStart, double dimensionLabelY)
        {
            var d_width = MathEx.RoundToPrecision(width, 4);
            var d_height = MathEx.RoundToPrecision(height, 4);
           

            string textWithSpaces = _isFraction ? Fract.MakeFraction(d_width) +
                " X " + Fract.MakeFraction(d_height) : $"{d_width} X {d_height}";

            string textWithNewLine =
            _isFraction == true ? Fract.MakeFraction(d_width) +
                " \r\n X \r\n " + Fract.MakeFraction(d_height) : $"{d_width} \r\n X \r\n {d_height}";

            var stringValue = d_width < 20 ? textWithNewLine : textWithSpaces;

            var multiText = new MultilineText(textStart, dimensionLabelY, stringValue, d_width, 2, 3)
            {
                Wrap = true,
                Alignment = Text.alignmentType.BaselineCenter,
                LayerName = "WBP_GlassDimensions"
            };
            entities.Add(multiText);
        }

        /// <summary>
        /// Estimates the label width as character count times letterLength and shifts it left by
        /// half of that to centre it. DrawIndividualGlass passes 2, so "A12" is 6 wide and starts 3
        /// left of labelX, 2.5 above labelY.
        /// </summary>
        private void AddLocationLabel(MetaLite lite, double labelX, double labelY, double letterLength, IList<Entity> entities)
        {
            var entityHeight = 2.5;

            var length = lite.LocationLabel.Count() * letterLength;
            var offset = length / 2;
            var x = labelX;
            var y = labelY + entityHeight;

            var text = new Text(x - offset, y, lite.LocationLabel, 3)
            {
                LayerName = "WBP_GlassLocations"
            };

            entities.Add(text);
        }

        /// <summary>
        /// Draws each vertical's back member. When BackMemberRuns is set, every fragment with
        /// bottom points is outlined, keeping the vertical as EntityData. WBP_BackMember is used
        /// when the system has face covers or pressure plates, or when the vertical is SSG;
        /// otherwise WBP_Frame. Without runs, only the first fragment is drawn, as an outline built
        /// from its bottom and top points.
        /// </summary>
        private void DrawVerticals(IList<Entity> entities, ElevationMetadata metadata)
        {
            foreach (var vertical in metadata.Verticals)
            {
                if (vertical.BackMemberRuns != null)
                {
                    foreach (var fragments in vertical.BackMemberFragments)
                    {
                        if (fragments.BottomPoints.Count == 0)
                        {
                            continue;
                        }

                        var outline = fragments.Region.GetOutline();
                        var lines = new LinearPath(outline)
                        {
                            EntityData = vertical
                        };
                        // ssgs use part number WO_FacecoverFrontInsulated with assembly type the same name when normally would use part number WO_BondedFacecoverFrontInsulated
                        // ssg pricing is based on each component as if it were assembly type BondedFacecoverFrontInsulated
                        // SSG verticals will just share 1 color
                        if ((metadata.FramingSystem?.HasFaceCovers == true
                            || metadata.FramingSystem?.HasPressurePlates == true
                            || (vertical.Assembly as VerticalAssembly)?.IsSsg == true))
                        {
                            lines.LayerName = "WBP_BackMember";
                        }
                        else
                        {
                            lines.LayerName = "WBP_Frame";
                        }
                        if (vertical.IsAlternated)
                        {
                            ApplyAlternateStyle(lines);
                        }
                        // Unlike the horizontals, a vertical can be both alternated and excluded,
                        // and then gets both styles.
                        if (vertical.IsExcluded)
                        {
                            ApplyExcludeStyle(lines);
                        }

                        entities.Add(lines);
                    }
                }
                else if (vertical.BackMemberFragments != null && vertical.BackMemberFragments.Count > 0 && vertical.BackMemberFragments.FirstOrDefault().BottomPoints.Count != 0)
                {
                    // Walks the bottom points as given, then the top points from right to left,
                    // then back to the first point to close the shape. For example, bottom
                    // (0,0),(2,0) and top (0,10),(2,10) give 0,0 → 2,0 → 2,10 → 0,10 → 0,0.
                    var outline = new List<Point3D>();

                    var maxPoints = new List<Point3D>();
                    var minPoints = new List<Point3D>();

                    foreach (var p in vertical.BackMemberFragments.FirstOrDefault().BottomPoints)
                    {
                        minPoints.Add(new Point3D(p.X, p.Y));
                    }

                    foreach (var p in vertical.BackMemberFragments.FirstOrDefault().TopPoints)
                    {
                        maxPoints.Add(new Point3D(p.X, p.Y));
                    }

                    outline.AddRange(minPoints);
                    outline.AddRange(maxPoints.OrderByDescending(tp => tp.X));
                    outline.Add(new Point3D(minPoints[0].X, minPoints[0].Y));

                    // Here the SSG test is not made: only face covers or pressure plates move the
                    // outline to WBP_BackMember.
                    var lines = new LinearPath(ClonePoints(outline))
                    {
                        LayerName = (metadata.FramingSystem?.HasFaceCovers != true
                            && metadata.FramingSystem?.HasPressurePlates != true) ? "WBP_Frame" : "WBP_BackMember",
                        EntityData = vertical
                    };

                    if (vertical.IsAlternated)
                    {
                        ApplyAlternateStyle(lines);
                    }
                    if (vertical.IsExcluded)
                    {
                        ApplyExcludeStyle(lines);
                    }

                    entities.Add(lines);
                }
            }
        }

        /// <summary>
        /// Excluded members are drawn with a long-dash line type set on the entity itself rather
        /// than from its layer.
        /// </summary>
        private static void ApplyExcludeStyle(LinearPath entity)
        {
            entity.LineTypeMethod = colorMethodType.byEntity;
            entity.LineTypeName = "LongDash";
        }
        /// <summary>
        /// Alternated members are drawn orange-red, set on the entity itself.
        /// </summary>
        private static void ApplyAlternateStyle(LinearPath entity)
        {
            entity.Color = Color.OrangeRed;
            entity.ColorMethod = colorMethodType.byEntity;
        }


        /// <summary>
        /// Copies every point into a new Point3D and returns them as an array.
        /// </summary>
        private static ICollection<Point3D> ClonePoints(List<Point3D> points)
        {
            return points.Select(p => new Point3D(p.X, p.Y, p.Z)).ToArray();
        }

        /// <summary>
        /// Set by GenerateDrawing and read by AddDimensionLabel to pick the suffix or separate-text
        /// form of dimension labels.
        /// </summary>
        bool drawingForExport;

        /// <summary>
        /// The sill and head receptors are drawn the same way, each only when present in the
        /// metadata.
        /// </summary>
        private void DrawSillReceptor(IList<Entity> entities, ElevationMetadata metadata)
        {
            var sillReceptor = metadata.SillReceptor;
            if (sillReceptor != null)
            {
                DrawReceptor(entities, sillReceptor);
            }
        }
        private void DrawHeadReceptor(IList<Entity> entities, ElevationMetadata metadata)
        {
            var headReceptor = metadata.HeadReceptor;
            if (headReceptor != null)
            {
                DrawReceptor(entities, headReceptor);
            }
        }
        /// <summary>
        /// Outlines every fragment of every run of the receptor on WBP_Receptors, keeping the
        /// fragment as EntityData; alternate receptors are drawn orange-red.
        /// </summary>
        private static void DrawReceptor(IList<Entity> entities, MetaReceptor receptor)
        {
            var fragments = receptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments);

            foreach (var fragment in fragments)
            {
                if (fragment.LeftPoints[0] == fragment.RightPoints[0])
                {
                    return;
                }

                var outline = fragment.Region.GetOutline();
                var lines = new LinearPath(outline)
                {
                    LayerName = "WBP_Receptors",
                    EntityData = fragment
                };

                if (receptor.IsAlternate)
                {
                    ApplyAlternateStyle(lines);
                }
                entities.Add(lines);
            }
        }

        /// <summary>
        /// Resets the row cursors one row out from the opening: -12 on the left, 12 above the rough
        /// opening height, and 12 past the rough opening width. It then adds the width dimensions
        /// and after them the height dimensions. Daylight widths take the rows nearest the top
        /// edge. Entrance, frame and rough opening widths each go one row further out. Centerline
        /// dimensions sit 2.5 below the current top row without moving it.
        /// </summary>
        private void DrawDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            _leftDimensionX =  -12;
            _topDimensionY = metadata.RoughOpeningHeight + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS + INITIAL_DIMENSION_STEP;
            _rightDimensionX = metadata.ActualRoughOpeningWidth + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS + INITIAL_DIMENSION_STEP;
            if (_settings.ShowDimensionsForDayLightOpening)
            {
                DrawDaylightWidthDimensions(entities, metadata);

            }
            if (_settings.ShowDimensionsForEntrances)
            {
                DrawEntranceWidthDimensions(entities, metadata);

            }
            if (_settings.ShowDimensionsForFrame)
            {
                DrawFrameWidthDimension(entities, metadata);

            }
            if (_settings.ShowDimensionsForRoughOpening)
            {
                DrawRoughOpeningWidthDimension(entities, metadata);

            }
            // Always shown because not toggleable
            DrawCenterlinesDimensions(entities, metadata);
            if (_settings.ShowDimensionsForCaulk)
            {
                DrawCaulkJointWidthDimensions(entities, metadata);
            }
            if (_settings.ShowDimensionsForDayLightOpening)
            {
                DrawDaylightHeightDimensions(entities, metadata);

            }
            // Jamb heights run after the frame and rough opening steps only in the list order;
            // they compare against those extents computed directly, not against the dimensions
            // drawn later.
            DrawJambHeight(entities, metadata);

            if (_settings.ShowDimensionsForFrame)
            {
                DrawFrameHeightDimension(entities, metadata);

            }

            if (_settings.ShowDimensionsForRoughOpening)
            {
                DrawRoughOpeningHeightDimension(entities, metadata);

            }
            // No settings for these
            DrawSubSillDimension(entities, metadata);
            DrawBulkheadHeightDimensions(entities, metadata);
            DrawDaylightHeightFromBottomDimensions(entities, metadata);


            if (_settings.ShowDimensionsForCaulk)
            {
                DrawCaulkJointHeightDimensions(entities, metadata);

            }
        }



        /// <summary>
        /// Dimensions the jamb heights at the first and last vertical and at the first door jamb,
        /// each spanning the Y extent of that vertical's back member runs. A jamb is skipped when a
        /// dimension already in the list has exactly those extension Y values, or when its span
        /// matches the frame or rough opening extents and that dimension is turned on. The first
        /// jamb and the door jamb use left rows; the last jamb uses a right row.
        /// </summary>
        private void DrawJambHeight(IList<Entity> entities, ElevationMetadata metadata)
        {
            var existingDims = entities.Where(e => e is LinearDim).Cast<LinearDim>().ToList();
            var cs = GetFrameYExtents(metadata);
            var frameMinY = cs.minY;
            var frameMaxY = cs.maxY;
            var roughOpeningExts = GetRoughOpeningYExtents(metadata);
            var roughMinY = roughOpeningExts.minY;
            var roughMaxY = roughOpeningExts.maxY;

            if (_settings.ShowDimensionsForJamb && !metadata.IsPunchOpening)
            {
                // Minimum starts at the frame height and maximum at 0, so the loop shrinks them to
                // the runs' real span; with no runs the values stay inverted.
                var minY = metadata.FrameHeight;
                var maxY = 0.0;

                var vertical = metadata.Verticals.First();

                if (!vertical.IsDoorJamb)
                {
                    foreach (var bm in vertical.BackMemberRuns)
                    {
                        if (bm.Region == null)
                        {
                            throw new MetadataException("bm.Region is null");
                        }
                        var bmMinY = bm.Region.GetMinY();
                        var bmMaxY = bm.Region.GetMaxY();
                        minY = Math.Min(minY, bmMinY);
                        maxY = Math.Max(maxY, bmMaxY);
                    }

                    // Exact equality is used against existing dimensions, while the frame and
                    // rough opening checks allow approximate matches.
                    var exit = existingDims.Any(d => d.ExtLine1.Y == minY && d.ExtLine2.Y == maxY);

                    var checkMinY = MathEx.AreApproximatelySame(frameMinY, minY) && MathEx.AreApproximatelySame(frameMaxY, maxY) && _settings.ShowDimensionsForFrame;
                    var checkRoughy = MathEx.AreApproximatelySame(roughMinY, minY) && MathEx.AreApproximatelySame(roughMaxY, maxY) && _settings.ShowDimensionsForRoughOpening;

                    if (!exit && !checkMinY && !checkRoughy)
                    {
                        var jambLeft = new LinearDim(LeftDimensionPlane, GetFirstIntersectingPointHorizontallyRight(new Point3D(0, minY), metadata), GetFirstIntersectingPointHorizontallyRight(new Point3D(0, maxY), metadata), new Point3D(_leftDimensionX * DimensionScaleX, (maxY - minY) / 2), DIMENSION_TEXT_HEIGHT)
                        {
                            ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS,
                            LayerName = "WBP_Dimensions",
                        };

                        DimensionFractionOrDecimalFormat(jambLeft);

                        jambLeft.Alignment = Text.alignmentType.BottomCenter;
                        jambLeft.LeftArrowhead = arrowheadType.ArrowTick;
                        jambLeft.RightArrowhead = arrowheadType.ArrowTick;
                        jambLeft.ArrowheadSize = ARROW_SIZE;
                        jambLeft.Precision = DIMENSION_PRECISION;

                        entities.Add(jambLeft);
                        AddDimensionLabel(entities, jambLeft, "Jamb");
                        // The new dimension is recorded so the right jamb and door jamb checks see
                        // it and don't repeat an equal span.
                        existingDims.Add(jambLeft);
                        IncrementLeftDimensionStep();
                    }
                }
            }

            if (_settings.ShowDimensionsForJamb && !metadata.IsPunchOpening)
            {
                var minY = metadata.FrameHeight;
                var maxY = 0.0;

                var vertical = metadata.Verticals.Last();

                if (!vertical.IsDoorJamb)
                {
                    foreach (var bm in vertical.BackMemberRuns)
                    {
                        var bmMinY = bm.Region.GetMinY();
                        var bmMaxY = bm.Region.GetMaxY();
                        minY = Math.Min(minY, bmMinY);
                        maxY = Math.Max(maxY, bmMaxY);
                    }

                    var exit = existingDims.Any(d => d.ExtLine1.Y == minY && d.ExtLine2.Y == maxY);

                    var checkMinY = MathEx.AreApproximatelySame(frameMinY, minY) && MathEx.AreApproximatelySame(frameMaxY, maxY) && _settings.ShowDimensionsForFrame;
                    var checkRoughy = MathEx.AreApproximatelySame(roughMinY, minY) && MathEx.AreApproximatelySame(roughMaxY, maxY) && _settings.ShowDimensionsForRoughOpening;

                    if (!exit && !checkMinY && !checkRoughy)
                    {
                        var jambRight = new LinearDim(RightDimensionPlane, GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth, minY), metadata), GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth, maxY), metadata), new Point3D(_rightDimensionX * DimensionScaleX, (maxY - minY) / 2), DIMENSION_TEXT_HEIGHT)
                        {
                            ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS,
                            LayerName = "WBP_Dimensions",
                        };

                        DimensionFractionOrDecimalFormat(jambRight);

                        jambRight.Alignment = Text.alignmentType.BottomCenter;
                        jambRight.LeftArrowhead = arrowheadType.ArrowTick;
                        jambRight.RightArrowhead = arrowheadType.ArrowTick;
                        jambRight.ArrowheadSize = ARROW_SIZE;
                        jambRight.Precision = DIMENSION_PRECISION;

                        entities.Add(jambRight);
                        AddDimensionLabel(entities, jambRight, "Jamb");
                        existingDims.Add(jambRight);
                        IncrementRightDimensionStep();
                    }
                }
            }

            if (_settings.ShowDimensionsForDoorJamb)
            {
                var vertical = metadata.Verticals.FirstOrDefault(v => v.IsDoorJamb);
                if (vertical != null)
                {
                    // Here the minimum starts at 0, so the span always reaches down to 0 or below.
                    var minY = 0.0;
                    var maxY = 0.0;

                    foreach (var bm in vertical.BackMemberRuns)
                    {
                        var bmMinY = bm.Region.GetMinY();
                        var bmMaxY = bm.Region.GetMaxY();
                        minY = Math.Min(minY, bmMinY);
                        maxY = Math.Max(maxY, bmMaxY);
                    }

                    var exit = existingDims.Any(d => d.ExtLine1.Y == minY && d.ExtLine2.Y == maxY);

                    var checkMinY = MathEx.AreApproximatelySame(frameMinY, minY) && MathEx.AreApproximatelySame(frameMaxY, maxY) && _settings.ShowDimensionsForFrame;
                    var checkRoughy = MathEx.AreApproximatelySame(roughMinY, minY) && MathEx.AreApproximatelySame(roughMaxY, maxY) && _settings.ShowDimensionsForRoughOpening;

                    if (!exit && !checkMinY && !checkRoughy)
                    {
                        var dimension = new LinearDim(LeftDimensionPlane, GetFirstIntersectingPointHorizontallyRight(new Point3D(0, minY), metadata), GetFirstIntersectingPointHorizontallyRight(new Point3D(0, maxY), metadata), new Point3D(_leftDimensionX * DimensionScaleX, (maxY - minY) / 2), DIMENSION_TEXT_HEIGHT)
                        {
                            ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS,
                            LayerName = "WBP_Dimensions",
                        };

                        DimensionFractionOrDecimalFormat(dimension);

                        dimension.Alignment = Text.alignmentType.BottomCenter;
                        dimension.LeftArrowhead = arrowheadType.ArrowTick;
                        dimension.RightArrowhead = arrowheadType.ArrowTick;
                        dimension.ArrowheadSize = ARROW_SIZE;
                        dimension.Precision = DIMENSION_PRECISION;

                        entities.Add(dimension);
                        AddDimensionLabel(entities, dimension, "Door Jamb");
                        IncrementLeftDimensionStep();
                    }
                }
            }
        }

        /// <summary>
        /// Adds one "Bulkhead" height dimension when any panel has a bulkhead; punched openings get
        /// none. If every panel has one, the dimension runs up the right side from 0 to the
        /// bulkhead height on the next right row. Otherwise it is drawn inside the first bulkhead
        /// panel, at its centre X with extension lines hidden. The right cursor advances in both
        /// cases.
        /// </summary>
        private void DrawBulkheadHeightDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            var bulkheadHeight = 0.0;
            double bulkheadX;
            LinearDim spDimRight = new LinearDim(LeftDimensionPlane, new Point3D(), new Point3D(), new Point3D(), DIMENSION_TEXT_HEIGHT);

            var bulkheadPanels = metadata.Panels.FindAll(p => p.BulkheadHeight > 0);
            // After this, bulkheadHeight holds the height of the last bulkhead panel in list
            // order; only the all-bulkhead case uses it.
            bulkheadPanels.ForEach((p) => bulkheadHeight = p.BulkheadHeight);

            if (bulkheadPanels.Count() == 0)
            {
                return;
            }

            if (bulkheadPanels.Count() == metadata.Panels.Count())
            {
                spDimRight = new LinearDim(RightDimensionPlane, GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth * DimensionScaleX, 0), metadata), GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth * DimensionScaleX, bulkheadHeight), metadata), new Point3D(_rightDimensionX * DimensionScaleX, bulkheadHeight), DIMENSION_TEXT_HEIGHT);
            }
            else if (bulkheadPanels.Count > 0) //there is at least 1 bulkhead panel
            {
                var firstBulkheadPanel = bulkheadPanels.First();

                bulkheadX = firstBulkheadPanel.X + (firstBulkheadPanel.Width / 2);
                bulkheadHeight = firstBulkheadPanel.BulkheadHeight;

                spDimRight = new LinearDim(RightDimensionPlane, new Point3D(bulkheadX, 0), new Point3D(bulkheadX, bulkheadHeight), new Point3D(bulkheadX, bulkheadHeight / 2), DIMENSION_TEXT_HEIGHT)
                {
                    ShowExtLine1 = false,
                    ShowExtLine2 = false
                };
            }

            spDimRight.LayerName = "WBP_Dimensions";

            DimensionFractionOrDecimalFormat(spDimRight);

            spDimRight.Alignment = Text.alignmentType.BottomCenter;
            spDimRight.LeftArrowhead = arrowheadType.ArrowTick;
            spDimRight.RightArrowhead = arrowheadType.ArrowTick;
            spDimRight.ArrowheadSize = ARROW_SIZE;
            spDimRight.Precision = DIMENSION_PRECISION;

            entities.Add(spDimRight);
            var dimensionLabel = "Bulkhead";
            AddDimensionLabel(entities, spDimRight, dimensionLabel);

            IncrementRightDimensionStep();
        }


        /// <summary>
        /// Dimensions the sill receptor profile on the right, from the last panel's bulkhead height
        /// up by the profile. Nothing is added for punched openings or without a sill receptor. A
        /// second dimension is added at the right wall of the rightmost non-bulkhead panel, from
        /// its bottom caulk joint, under four conditions: some but not all panels have bulkheads,
        /// no non-bulkhead panel is numbered past the rightmost bulkhead panel, and at least one
        /// non-bulkhead panel is outside an entrance. Labels are empty.
        /// </summary>
        private void DrawSubSillProfile(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            if (metadata.SillReceptor == null)
            {
                return;
            }

            var sillHeight = metadata.SillReceptor.Profile;
            var bulkheadHeight = 0.0;

            // Only the last panel's bulkhead height survives this loop.
            metadata.Panels.ForEach((p) => bulkheadHeight = p.BulkheadHeight);

            var minSillAdd = bulkheadHeight;
            var maxSillAdd = bulkheadHeight + sillHeight;

            var bulkheadPanels = metadata.Panels.FindAll(p => p.BulkheadHeight > 0);

            var nonBulkheadPanels = metadata.Panels.FindAll(p => p.BulkheadHeight == 0);
            var nonBulkheadPanelsForEntrance = nonBulkheadPanels.FindAll(p => p.IsPartOfEntrance);

            MetaPanel rightMostBulkheadPanel = new MetaPanel();
            if (bulkheadPanels.Count() > 0)
            {
                rightMostBulkheadPanel = bulkheadPanels.Last();
            }


            LinearDim spDimRight;

            if (bulkheadPanels.Count() > 0 &&
                bulkheadPanels.Count() < metadata.Panels.Count() &&
                !nonBulkheadPanels.Any(p => p.Number > rightMostBulkheadPanel.Number) &&
                nonBulkheadPanels.Count() > nonBulkheadPanelsForEntrance.Count())
            {
                var rMostNonBulkheadPanel = metadata.Panels.FindAll(p => p.BulkheadHeight == 0).Last();

                var bulkRightSideWall = rMostNonBulkheadPanel.X + rMostNonBulkheadPanel.Width;
                var minYBulk = rMostNonBulkheadPanel.BottomCaulkJoint;
                var maxYBulk = rMostNonBulkheadPanel.BottomCaulkJoint + sillHeight;

                spDimRight = new LinearDim(RightDimensionPlane, new Point3D(bulkRightSideWall + 2, minYBulk), new Point3D(bulkRightSideWall + 2, maxYBulk), new Point3D(bulkRightSideWall + INITIAL_DIMENSION_STEP, minSillAdd), DIMENSION_TEXT_HEIGHT);
                spDimRight.TextLocation = elementPositionType.Inside;
                DimensionFractionOrDecimalFormat(spDimRight);
                spDimRight.LayerName = "WBP_Dimensions";
                spDimRight.Alignment = Text.alignmentType.BottomCenter;
                spDimRight.LeftArrowhead = arrowheadType.ArrowTick;
                spDimRight.RightArrowhead = arrowheadType.ArrowTick;
                spDimRight.Precision = DIMENSION_PRECISION;
                entities.Add(spDimRight);
                AddDimensionLabel(entities, spDimRight, "");
            }
            spDimRight = new LinearDim(RightDimensionPlane, new Point3D(metadata.ActualRoughOpeningWidth + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS, minSillAdd), new Point3D(metadata.ActualRoughOpeningWidth + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS, maxSillAdd), new Point3D(_rightDimensionX, minSillAdd), DIMENSION_TEXT_HEIGHT);
            spDimRight.TextLocation = elementPositionType.Inside;
            DimensionFractionOrDecimalFormat(spDimRight);
            spDimRight.LayerName = "WBP_Dimensions";
            spDimRight.Alignment = Text.alignmentType.BottomCenter;
            spDimRight.LeftArrowhead = arrowheadType.ArrowTick;
            spDimRight.RightArrowhead = arrowheadType.ArrowTick;
            spDimRight.Precision = DIMENSION_PRECISION;
            entities.Add(spDimRight);

            AddDimensionLabel(entities, spDimRight, "");
        }

        /// <summary>
        /// Adds the left and right caulk joint widths along the top, each only when greater than 0
        /// and never for punched openings. They span from each outside edge inward by the caulk
        /// width and sit 12 above the rough opening height at a fixed offset, not on a row cursor,
        /// so they don't move other rows.
        /// </summary>
        private void DrawCaulkJointWidthDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            var caulkJoints = metadata.CaulkJoints;

            double offset = 12;
            var left = caulkJoints.Left;
            var right = caulkJoints.Right;

            if (left > 0)
            {
                var dimensionLeft = new LinearDim(TopDimensionPlane, new Point3D(0, left + metadata.RoughOpeningHeight + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS), new Point3D(0 + left, left + metadata.RoughOpeningHeight + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS), new Point3D(0, metadata.RoughOpeningHeight + offset), DIMENSION_TEXT_HEIGHT);

                dimensionLeft.LayerName = "WBP_Dimensions";

                DimensionFractionOrDecimalFormat(dimensionLeft);

                dimensionLeft.Alignment = Text.alignmentType.BottomCenter;
                dimensionLeft.LeftArrowhead = arrowheadType.ArrowTick;
                dimensionLeft.RightArrowhead = arrowheadType.ArrowTick;
                dimensionLeft.ArrowheadSize = ARROW_SIZE;
                dimensionLeft.Precision = DIMENSION_PRECISION;

                entities.Add(dimensionLeft);
                var dimensionLabel = "";
                AddDimensionLabel(entities, dimensionLeft, dimensionLabel);
            }
            if (right > 0)
            {
                var dimensionRight = new LinearDim(TopDimensionPlane, new Point3D(metadata.ActualRoughOpeningWidth, right + metadata.RoughOpeningHeight + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS), new Point3D(metadata.ActualRoughOpeningWidth - right, right + metadata.RoughOpeningHeight + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS), new Point3D(metadata.ActualRoughOpeningWidth, metadata.RoughOpeningHeight + offset), DIMENSION_TEXT_HEIGHT);

                dimensionRight.LayerName = "WBP_Dimensions";

                DimensionFractionOrDecimalFormat(dimensionRight);

                dimensionRight.Alignment = Text.alignmentType.BottomCenter;
                dimensionRight.LeftArrowhead = arrowheadType.ArrowTick;
                dimensionRight.RightArrowhead = arrowheadType.ArrowTick;
                dimensionRight.ArrowheadSize = ARROW_SIZE;
                dimensionRight.Precision = DIMENSION_PRECISION;

                entities.Add(dimensionRight);
                var dimensionLabel = "";
                AddDimensionLabel(entities, dimensionRight, dimensionLabel);
            }
        }
        /// <summary>
        /// Adds the bottom and top caulk joint heights on the left at fixed x -2 to -12, not on a
        /// row cursor. They are skipped for punched openings and values of 0. When every panel has
        /// a bulkhead, the bottom joint is raised by the smallest bulkhead height; bulkheads of 10
        /// and 8 put it at 8. An opening whose only panel is an entrance gets no bottom joint
        /// dimension.
        /// </summary>
        private void DrawCaulkJointHeightDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            var caulkJoints = metadata.CaulkJoints;

            var bottom = caulkJoints.Bottom;
            var top = caulkJoints.Top;
            var bulkheadPanels = metadata.Panels.FindAll(p => p.BulkheadHeight > 0);

            double bulkheadHeight = 0;

            if (bulkheadPanels.Count() == metadata.Panels.Count())
            {
                foreach (var panel in bulkheadPanels)
                {
                    // A height of 0 means nothing was taken yet, so the first panel sets it and
                    // later panels can only lower it.
                    if (bulkheadHeight == 0 || panel.BulkheadHeight < bulkheadHeight)
                    {
                        bulkheadHeight = panel.BulkheadHeight;
                    }
                }
            }


            if (bottom > 0)
            {

                if (!(metadata.Panels.Count() == 1 && (metadata.Panels.First().IsPartOfEntrance)))
                {
                    var dimensionLeftBottom = new LinearDim(LeftDimensionPlane, new Point3D(-2, bottom + bulkheadHeight), new Point3D(-2, 0 + bulkheadHeight), new Point3D(-12, 0 + bulkheadHeight), DIMENSION_TEXT_HEIGHT);

                    dimensionLeftBottom.LayerName = "WBP_Dimensions";

                    DimensionFractionOrDecimalFormat(dimensionLeftBottom);

                    dimensionLeftBottom.Alignment = Text.alignmentType.BottomCenter;
                    dimensionLeftBottom.LeftArrowhead = arrowheadType.ArrowTick;
                    dimensionLeftBottom.RightArrowhead = arrowheadType.ArrowTick;
                    dimensionLeftBottom.ArrowheadSize = ARROW_SIZE;
                    dimensionLeftBottom.Precision = DIMENSION_PRECISION;

                    entities.Add(dimensionLeftBottom);
                    var dimensionLabel = "";
                    AddDimensionLabel(entities, dimensionLeftBottom, dimensionLabel);
                }
            }
            if (top > 0)
            {
                var dimensionLeftTop = new LinearDim(LeftDimensionPlane, new Point3D(-2, metadata.RoughOpeningHeight), new Point3D(-2, metadata.RoughOpeningHeight - top), new Point3D(-12, metadata.RoughOpeningHeight), DIMENSION_TEXT_HEIGHT);

                dimensionLeftTop.LayerName = "WBP_Dimensions";

                DimensionFractionOrDecimalFormat(dimensionLeftTop);

                dimensionLeftTop.Alignment = Text.alignmentType.BottomCenter;
                dimensionLeftTop.LeftArrowhead = arrowheadType.ArrowTick;
                dimensionLeftTop.RightArrowhead = arrowheadType.ArrowTick;
                dimensionLeftTop.ArrowheadSize = ARROW_SIZE;
                dimensionLeftTop.Precision = DIMENSION_PRECISION;

                entities.Add(dimensionLeftTop);
                var dimensionLabel = "";
                AddDimensionLabel(entities, dimensionLeftTop, dimensionLabel);
            }
        }
        /// <summary>
        /// Adds a "CL" dimension from x 0 to the centreline of each fixed vertical; punched
        /// openings get none. A vertical at X 48 with profile 2 gives a centreline at 49, with text
        /// placed at x 24.5. All of them share the row 2.5 below the current top cursor and the
        /// cursor is not advanced.
        /// </summary>
        private void DrawCenterlinesDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            var snapZ = new Plane();

            foreach (var vertical in metadata.Verticals)
            {
                if (vertical.IsFixed)
                {
                    var cl = vertical.X + (vertical.Profile / 2);

                    var dimensionTop = new LinearDim(snapZ, new Point2D(0, metadata.RoughOpeningHeight), new Point2D(vertical.X + (vertical.Profile / 2), metadata.RoughOpeningHeight), new Point2D(0 + (cl / 2), (_topDimensionY - 2.5) * DimensionScaleX), DIMENSION_TEXT_HEIGHT)
                    {
                        Alignment = Text.alignmentType.BottomCenter,
                        LeftArrowhead = arrowheadType.ArrowTick,
                        RightArrowhead = arrowheadType.ArrowTick,
                        ArrowheadSize = ARROW_SIZE,
                        ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
                    };

                    if (_isMetric)
                    {
                        dimensionTop.TextSuffix = " mm";
                    }
                    DimensionFractionOrDecimalFormat(dimensionTop);

                    dimensionTop.LayerName = "WBP_Dimensions";
                    dimensionTop.Precision = DIMENSION_PRECISION;
                    entities.Add(dimensionTop);
                    AddDimensionLabel(entities, dimensionTop, "CL");
                }
            }
        }
        /// <summary>
        /// Adds an "Entrance" width for each valid entrance, from its start panel's left edge to
        /// its end panel's right edge, each end pulled in by the subframe header profile when the
        /// entrance has a subframe. Both ends are dropped onto the elevation's top edge. All
        /// entrances share one row, which is advanced once if any entrances exist, even when all
        /// are invalid. Punched openings get none.
        /// </summary>
        private void DrawEntranceWidthDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            foreach (var entrance in metadata.Entrances)
            {
                if (!entrance.InvalidEntrance)
                {
                    double subFrameProf = 0.0;
                    var firstEntrancePanel = metadata.Panels.FirstOrDefault(p => p.Number == entrance.Command.StartPanel);
                    var lastEntrancePanel = metadata.Panels.FirstOrDefault(p => p.Number == entrance.Command.EndPanel);

                    if (firstEntrancePanel.Entrance.IsSubframe)
                    {
                        subFrameProf = firstEntrancePanel.Entrance.SubframeHeader.Profile;
                    }

                    var entranceWidth = lastEntrancePanel.X + lastEntrancePanel.Width - firstEntrancePanel.X;

                    var p1 = GetFirstIntersectionPointVerticallyDown(new Point2D(firstEntrancePanel.X + subFrameProf, metadata.RoughOpeningHeight), metadata);
                    var p2 = GetFirstIntersectionPointVerticallyDown(new Point2D(lastEntrancePanel.X + lastEntrancePanel.Width - subFrameProf, metadata.RoughOpeningHeight), metadata);
                    var p3 = new Point2D(firstEntrancePanel.X + entranceWidth / 2, _topDimensionY * DimensionScaleX);

                    var entranceDim = new LinearDim(TopDimensionPlane, p1, p2, p3, DIMENSION_TEXT_HEIGHT)
                    {
                        ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
                    };

                    if (_isMetric)
                    {
                        entranceDim.TextSuffix = " mm";
                    }

                    DimensionFractionOrDecimalFormat(entranceDim);

                    entranceDim.LeftArrowhead = arrowheadType.ArrowTick;
                    entranceDim.RightArrowhead = arrowheadType.ArrowTick;
                    entranceDim.ArrowheadSize = ARROW_SIZE;
                    entranceDim.LayerName = "WBP_Dimensions";
                    entranceDim.Precision = DIMENSION_PRECISION;
                    entities.Add(entranceDim);

                    var dimensionLabel = "Entrance";
                    AddDimensionLabel(entities, entranceDim, dimensionLabel);
                }
            }

            if (metadata.Entrances.Count > 0)
            {
                IncrementTopDimensionStep();
            }
        }

        /// <summary>
        /// Adds daylight opening widths along the top. Each lite yields a left and right daylight
        /// edge, repeats are merged by that pair, and the spans are packed into rows so that spans
        /// sharing a row don't touch or overlap. Afterwards the top cursor moves past every row
        /// used.
        /// </summary>
        private void DrawDaylightWidthDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            var snapZ = new Plane();

            var uniqueDaylightOpenings = new Dictionary<string, Daylight>();

            foreach (var lite in metadata.Lites)
            {
                // A lite whose panels exactly match an entrance is left to the entrance dimension,
                // unless that entrance has a subframe with a first door leaf. Door leaf lites,
                // lites with side stops, and all lites when entrance dimensions are off are always
                // kept.
                if (!metadata.Entrances.Any((e) => e.Command.StartPanel == lite.PanelNumbers[0] && e.Command.EndPanel == lite.PanelNumbers[lite.PanelNumbers.Count - 1] && (!e.IsSubframe || e.DoorLeaf1 == null))
                    || lite.IsDoorLeafLite || lite.Stops.HasLeft || lite.Stops.HasRight || !_settings.ShowDimensionsForEntrances)
                {
                    var daylight = new Daylight();

                    // The daylight opening region's values are used when present; otherwise the
                    // lite edges are moved inward by the left and right stop profiles.
                    if (lite.DaylightOpeningRegion != null)
                    {
                        daylight.Left = lite.DayLightOpeningX;
                        daylight.Right = daylight.Left + lite.DayLightOpeningWidth;
                    }
                    else
                    {
                        daylight.Left = lite.X + (lite.Stops.LeftStop?.Profile ?? 0);
                        daylight.Right = lite.X + lite.Width - (lite.Stops.RightStop?.Profile ?? 0);
                    }

                    var key = daylight.Left + ":" + daylight.Right;

                    if (!uniqueDaylightOpenings.ContainsKey(key))
                    {
                        uniqueDaylightOpenings.Add(key, daylight);
                    }
                }
            }

            var daylightOpenings = uniqueDaylightOpenings.Values.ToList();

            // Narrowest spans first, so they fill the lower rows before wider ones need new rows.
            daylightOpenings.Sort((d1, d2) =>
            {
                var cmp = (d1.Right - d1.Left).CompareTo(d2.Right - d2.Left);
                if (cmp == 0)
                {
                    return d1.PanelNumber.CompareTo(d2.PanelNumber);
                }
                return cmp;
            });

            var drawnDaylightOpenings = new List<List<Daylight>>();

            foreach (var d in daylightOpenings)
            {
                var firsDayLightPoint = GetFirstIntersectionPointVerticallyDown(new Point2D(d.Left, metadata.RoughOpeningHeight), metadata);
                var secondsDayLightPoint = GetFirstIntersectionPointVerticallyDown(new Point2D(d.Right, metadata.RoughOpeningHeight), metadata);
                var lastTopDim = new Point2D((d.Right - d.Left) / 2 + d.Left, _topDimensionY * DimensionScaleX);
                var linearDim = new LinearDim(snapZ, firsDayLightPoint, secondsDayLightPoint, lastTopDim, DIMENSION_TEXT_HEIGHT);

                linearDim.Alignment = Text.alignmentType.BottomCenter;
                DimensionFractionOrDecimalFormat(linearDim);
                linearDim.LeftArrowhead = arrowheadType.ArrowTick;
                linearDim.RightArrowhead = arrowheadType.ArrowTick;
                linearDim.ArrowheadSize = ARROW_SIZE;
                linearDim.ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS;
                if (_isMetric)
                {
                    linearDim.TextSuffix = " mm";
                }
                DimensionFractionOrDecimalFormat(linearDim);
                linearDim.Precision = DIMENSION_PRECISION;
                linearDim.LayerName = "WBP_Dimensions";
                // The span is recorded in the row it was given so later spans see it as occupied.
                var drawnListText = EnsureRowWithSpace(d, drawnDaylightOpenings, true, metadata);

                // actual drawn add
                drawnListText.Add(d);

                // The row index sets the height: row 0 is at rough opening height + 12, row 1 at +
                // 23, row 2 at + 34.
                linearDim.DimLinePosition.Y = metadata.RoughOpeningHeight + (drawnDaylightOpenings.IndexOf(drawnListText) * DIMENSION_STEP_SPACING) + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS + INITIAL_DIMENSION_STEP;

                entities.Add(linearDim);
                AddDimensionLabel(entities, linearDim, _settings.DayLightOpeningLabel);
            }

            // Start the next dimension row above all daylight rows
            _topDimensionY = metadata.RoughOpeningHeight + drawnDaylightOpenings.Count * DIMENSION_STEP_SPACING + GAP_BETWEEN_ELEVATION_AND_DIMENSIONS + INITIAL_DIMENSION_STEP;
        }

        // This goes "down" aka "vertically", because down is the elevation below the rough opening
        private Point2D GetFirstIntersectionPointVerticallyDown(Point2D firstPoint, ElevationMetadata metadata)
        {

            // Casts a segment from the point straight down to y 0 against the first contour of the
            // elevation region and keeps the highest hit, which is the elevation's top edge at
            // that X. With no hit, the start point is returned unchanged.
            var secondPoint = new Point2D(firstPoint.X, 0);

            var ints = new LinearPath(firstPoint, secondPoint).IntersectWith(metadata.ElevationRegion.ContourList.First(), 0, true);

            if (ints.Any() && ints.Any())
            {
                // Grab the highest intersection
                firstPoint = ints.OrderByDescending(p => p.Y).First();
            }
            return firstPoint;
        }

        /// <summary>
        /// Casts from the point toward x = rough opening width and returns the leftmost hit on the
        /// elevation contour, which is the elevation's left edge at that height; with no hit the
        /// point is returned as given.
        /// </summary>
        private Point3D GetFirstIntersectingPointHorizontallyRight(Point3D firstPoint, ElevationMetadata metadata)
        {
            var secondPoint = new Point3D(metadata.ActualRoughOpeningWidth, firstPoint.Y);

            var ints = new LinearPath(firstPoint, secondPoint).IntersectWith(metadata.ElevationRegion.ContourList.First(), 0, true);

            if (ints.Any())
            {
                firstPoint = ints.OrderBy(p => p.X).First();
            }
            return firstPoint;
        }

        /// <summary>
        /// Mirror of the rightward cast: runs toward x 0 and returns the rightmost hit, the
        /// elevation's right edge at that height, or the point unchanged when nothing is hit.
        /// </summary>
        private Point3D GetFirstIntersectingPointHorizontallyLeft(Point3D firstPoint, ElevationMetadata metadata)
        {
            var secondPoint = new Point3D(0, firstPoint.Y);

            var ints = new LinearPath(firstPoint, secondPoint).IntersectWith(metadata.ElevationRegion.ContourList.First(), 0, true);

            if (ints.Any())
            {
                firstPoint = ints.OrderByDescending(p => p.X).FirstOrDefault();
            }
            return firstPoint;
        }

        /// <summary>
        /// Adds the rough opening width along the top on the next row, labelled with the settings'
        /// label. It is skipped when both side caulk joints are under 0.0001 and the frame width
        /// dimension is shown. For punched openings with an OHeavyDuty door frame, both ends shift
        /// left by the door frame profile, taken from its construction-style assembly or else its
        /// default profile.
        /// </summary>
        private void DrawRoughOpeningWidthDimension(IList<Entity> entities, ElevationMetadata metadata)
        {
            var caulkJoints = metadata.CaulkJoints;
            if (
                Math.Abs(caulkJoints.Left) < 0.0001
            &&
                Math.Abs(caulkJoints.Right) < 0.0001
            &&
                _settings.ShowDimensionsForFrame
                )
            {
                return;
            }

            var frameWidth = 0.0;

            Point2D p1, p2;

            if (metadata.IsPunchOpening)
            {
                var panel = metadata.Panels.FindAll(p => p.IsPartOfEntrance && !p.IsExtendingEntrance).First();
                var entrance = panel.Entrance;
                var doorFrame = entrance.DoorFrame;
                var oHeight = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.ConstructionStyleDoorFrame) != null
                    ? doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.ConstructionStyleDoorFrame).Profile
                    : doorFrame.DefaultProfile;

                if (doorFrame.FrameType == DoorFrameType.OHeavyDuty)
                {
                    frameWidth = oHeight;
                }
                p1 = GetFirstIntersectionPointVerticallyDown(new Point2D(0 - frameWidth, metadata.RoughOpeningHeight), metadata);
                p2 = GetFirstIntersectionPointVerticallyDown(new Point2D(metadata.ActualRoughOpeningWidth - (frameWidth), metadata.RoughOpeningHeight), metadata);
            }
            else
            {
                p1 = GetFirstIntersectionPointVerticallyDown(new Point2D(0, metadata.RoughOpeningHeight), metadata);
                p2 = GetFirstIntersectionPointVerticallyDown(new Point2D(metadata.ActualRoughOpeningWidth, metadata.RoughOpeningHeight), metadata);
            }

            var p3 = new Point2D((metadata.ActualRoughOpeningWidth / 2), _topDimensionY * DimensionScaleX);
            var roughOpeningDim = new LinearDim(TopDimensionPlane, p1, p2, p3, DIMENSION_TEXT_HEIGHT);
            if (_isMetric)
            {
                roughOpeningDim.TextSuffix = " mm";
            }
            roughOpeningDim.ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS;
            DimensionFractionOrDecimalFormat(roughOpeningDim);
            roughOpeningDim.Precision = DIMENSION_PRECISION;
            roughOpeningDim.LeftArrowhead = arrowheadType.ArrowTick;
            roughOpeningDim.RightArrowhead = arrowheadType.ArrowTick;
            roughOpeningDim.ArrowheadSize = ARROW_SIZE;
            roughOpeningDim.LayerName = "WBP_Dimensions";

            entities.Add(roughOpeningDim);
            AddDimensionLabel(entities, roughOpeningDim, _settings.RoughOpeningLabel);
            IncrementTopDimensionStep();
        }
        /// <summary>
        /// Adds the frame width along the top from the first vertical's left edge to the last
        /// vertical's right edge, on the next row. Verticals[0] throws when there are no verticals.
        /// The text is centred on (left caulk + frame width) / 2.
        /// </summary>
        private void DrawFrameWidthDimension(IList<Entity> entities, ElevationMetadata metadata)
        {
            var frameWidth = 0.0;
            var caulkWidth = 0.0;

            if (metadata.IsPunchOpening)
            {
                var panel = metadata.Panels.FindAll(p => p.IsPartOfEntrance && !p.IsExtendingEntrance).First();
                var entrance = panel.Entrance;
                var doorFrame = entrance.DoorFrame;
                var oHeight = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.ConstructionStyleDoorFrame) != null
                    ? doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.ConstructionStyleDoorFrame).Profile
                    : doorFrame.DefaultProfile;

                if (doorFrame.FrameType == DoorFrameType.OHeavyDuty)
                {
                    var lastVert = metadata.Verticals[metadata.Verticals.Count - 1];

                    frameWidth = oHeight;
                    // Example: profile 2, last vertical at X 98 and frame width 100 give
                    // caulkWidth 2 + 98 - 100 = 0, while the left end moves 2 to the left.
                    caulkWidth = frameWidth + lastVert.X - metadata.FrameWidth;
                }
            }

            var first = metadata.Verticals[0];
            var last = metadata.Verticals[metadata.Verticals.Count - 1];

            var p1 = GetFirstIntersectionPointVerticallyDown(new Point2D(first.X - frameWidth, metadata.RoughOpeningHeight), metadata);
            var p2 = GetFirstIntersectionPointVerticallyDown(new Point2D(last.X + last.Profile - caulkWidth, metadata.RoughOpeningHeight), metadata);
            var p3 = new Point2D((metadata.CaulkJoints.Left + metadata.FrameWidth) / 2, _topDimensionY * DimensionScaleX);


            var textLabel = _settings.FrameDimenionLabel;

            var frameDim = new LinearDim(TopDimensionPlane, p1, p2, p3, DIMENSION_TEXT_HEIGHT)
            {
                ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
            };

            if (_isMetric)
            {
                frameDim.TextSuffix = " mm";
            }
            DimensionFractionOrDecimalFormat(frameDim);
            frameDim.LeftArrowhead = arrowheadType.ArrowTick;
            frameDim.RightArrowhead = arrowheadType.ArrowTick;
            frameDim.ArrowheadSize = ARROW_SIZE;
            frameDim.LayerName = "WBP_Dimensions";
            frameDim.Precision = DIMENSION_PRECISION;
            entities.Add(frameDim);
            AddDimensionLabel(entities, frameDim, textLabel);
            IncrementTopDimensionStep();
        }

        /// <summary>
        /// Adds daylight opening heights on the left, the vertical counterpart of the width method.
        /// Each lite's bottom and top are moved inward by its bottom and top stop profiles, merged
        /// by that pair, sorted shortest first, and packed into left rows. Afterwards the left
        /// cursor moves past every row used, replacing its earlier value.
        /// </summary>
        private void DrawDaylightHeightDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            var uniqueDaylightOpenings = new Dictionary<string, Daylight>();

            foreach (var lite in metadata.Lites)
            {
                var daylight = new Daylight();
                var bottomStop = lite.Stops.BottomStop;
                if (bottomStop != null)
                {
                    daylight.Bottom = lite.Y + bottomStop.Profile;
                }
                else
                {
                    daylight.Bottom = lite.Y;
                }
                var topStop = lite.Stops.TopStop;
                if (topStop != null)
                {
                    daylight.Top = lite.Y + lite.Height - topStop.Profile;
                }
                else
                {
                    daylight.Top = lite.Y + lite.Height;
                }
                // PanelNumber is only used to break ties between equal heights in the sort below.
                daylight.PanelNumber = lite.PanelNumbers.First();

                var key = daylight.Top + ":" + daylight.Bottom;


                if (!uniqueDaylightOpenings.ContainsKey(key))
                {
                    uniqueDaylightOpenings.Add(key, daylight);
                }
            }

            var daylightOpenings = uniqueDaylightOpenings.Values.ToList();

            daylightOpenings.Sort((d1, d2) =>
            {
                var cmp = d1.Height.CompareTo(d2.Height);
                if (cmp == 0)
                {
                    return d1.PanelNumber.CompareTo(d2.PanelNumber);
                }
                return cmp;
            });

            var drawnDaylightOpenings = new List<List<Daylight>>();
            foreach (var d in daylightOpenings)
            {
                // Openings 0.5 or shorter get no dimension and take no row.
                if (d.Height <= .5)
                {
                    continue;
                }
                var cg = _leftDimensionX * DimensionScaleX; // lowest before jambs were calculated
                var frameMinY = GetFirstIntersectingPointHorizontallyRight(new Point3D(0, d.Top), metadata);
                var roMaxY = GetFirstIntersectingPointHorizontallyRight(new Point3D(0, d.Bottom), metadata);

                var p3 = new Point3D(cg, (d.Bottom + d.Top) / 2);
                var linearDim = new LinearDim(LeftDimensionPlane, frameMinY, roMaxY, p3, DIMENSION_TEXT_HEIGHT)
                {
                    ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
                };

                if (_isMetric)
                {
                    linearDim.TextSuffix = " mm";
                }
                DimensionFractionOrDecimalFormat(linearDim);

                linearDim.Precision = DIMENSION_PRECISION;
                linearDim.LeftArrowhead = arrowheadType.ArrowTick;
                linearDim.RightArrowhead = arrowheadType.ArrowTick;
                linearDim.ArrowheadSize = ARROW_SIZE;
                linearDim.LayerName = "WBP_Dimensions";
                linearDim.TextLocation = elementPositionType.Automatic;

                // Openings shorter than 15 reserve their span plus 10 below it when choosing a
                // row. This extended span is what is recorded, so nearby openings are kept off
                // that row. The row index then sets x: row 0 at -12 and row 2 at -34.
                List<Daylight> drawnListText = null;
                if (d.Height < 15)
                {
                    var nd = new Daylight();

                    nd.Bottom = d.Bottom - 10;
                    nd.Top = d.Top;

                    drawnListText = EnsureRowWithSpace(nd, drawnDaylightOpenings, false, metadata);
                    drawnListText.Add(nd);
                }
                else
                {
                    drawnListText = EnsureRowWithSpace(d, drawnDaylightOpenings, false, metadata);
                    drawnListText.Add(d);
                }

                // This doesn't go in the same direction as the other dimensions...
                // All of the others decrease the _topDimensionY and _leftDimension and _rightDimension values
                linearDim.DimLinePosition.X = (drawnDaylightOpenings.IndexOf(drawnListText) * -DIMENSION_STEP_SPACING) - GAP_BETWEEN_ELEVATION_AND_DIMENSIONS - INITIAL_DIMENSION_STEP;
                entities.Add(linearDim);

                AddDimensionLabel(entities, linearDim, _settings.DayLightOpeningLabel);
            }
            // Move the next dimension row left of all daylight rows
            _leftDimensionX = drawnDaylightOpenings.Count * -DIMENSION_STEP_SPACING - GAP_BETWEEN_ELEVATION_AND_DIMENSIONS - INITIAL_DIMENSION_STEP;
        }

        /// <summary>
        /// Finds or creates a row for a span. Horizontally, a row is used only when the rough
        /// opening width minus the widths already in it leaves room and no span in it touches or
        /// overlaps the new one. For example, with [0,50] in a row, [50,100] shares an end and so
        /// is refused. When no row fits, an empty row is appended and returned. Vertically, only
        /// the overlap test applies. Either way, the caller adds the span to the returned row.
        /// </summary>
        private List<Daylight> EnsureRowWithSpace(Daylight d, List<List<Daylight>> daylightRows, bool isHorizontal, ElevationMetadata metadata)
        {
            // New row will get added to the end if no existing match has room for the dimension
            var blankDaylightList = new List<Daylight>();

            if (isHorizontal)
            {
                for (var i = 0; i < daylightRows.Count; i++)
                {
                    var drawnList = daylightRows[i];
                    var dirtyWidthTotal = 0.0;
                    foreach (var r in drawnList)
                    {
                        var currentTotalSegment = r.Right - r.Left;
                        dirtyWidthTotal += currentTotalSegment;
                    }

                    var potentialNewTotal = d.Right - d.Left;

                    // We need a new row to make room
                    if ((metadata.ActualRoughOpeningWidth - dirtyWidthTotal) < potentialNewTotal)
                    {
                        if (i + 1 == daylightRows.Count)
                        {
                            daylightRows.Add(blankDaylightList);
                            return blankDaylightList;
                        }
                    }
                    else // We have room now add another segment (a dimension)
                    {
                        // Each test counts equal edges as contact, so spans that only meet at a
                        // point still go to separate rows.
                        if (!drawnList.Any(r =>
                            // Contain
                            r.Left <= d.Left && r.Right >= d.Right ||
                            // Inside
                            r.Left >= d.Left && r.Right <= d.Right ||
                            // Overhang Left
                            r.Left <= d.Left && r.Right >= d.Left ||
                            // Overhang Right
                            r.Left <= d.Right && r.Right >= d.Right
                        ))
                        {
                            return drawnList;
                        }
                    }
                }
                daylightRows.Add(blankDaylightList);
            }
            else
            {
                foreach (var drawnList in daylightRows)
                {
                    // Vertically the tests also count shared ends: an existing 0–40 span and a new
                    // 40–80 span go to different rows.
                    if (!drawnList.Any(r =>
                        // Overhang top
                        r.Top >= d.Top && r.Bottom <= d.Top ||
                        // Overhang Bottom
                        r.Top <= d.Top && r.Top >= d.Bottom ||
                        // Deep within (can't overhang both)
                        r.Top > d.Top && r.Bottom < d.Bottom
                    ))
                    {
                        return drawnList;
                    }
                }
                daylightRows.Add(blankDaylightList);
            }
            return blankDaylightList;
        }

        /// <summary>
        /// Adds the sub-sill height on the right when the framing system has a continuous sill. It
        /// spans from the lowest receptor fragment bottom up by the receptor assembly's profile. It
        /// throws when the receptor or its assembly is missing, and adds nothing when the receptor
        /// has no fragments. The text goes outside the dimension and the right cursor advances.
        /// </summary>
        private void DrawSubSillDimension(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.FramingSystem?.HasContinuousSill ?? false)
            {
                if (metadata.SillReceptor == null)
                {
                    throw new NullReferenceException("SillReceptor is null but HasContinuousSill is true");
                }
                var receptorDefinition = metadata.SillReceptor.Assembly;

                if (receptorDefinition == null)
                {
                    throw new NullReferenceException("SillReceptor.Assembly is null but HasContinuousSill is true");
                }

                var fragments = metadata.SillReceptor.ReceptorRuns.SelectMany((r) => r.ReceptorFragments);

                if (fragments.Count() == 0)
                    return;

                var minY = fragments.Min(f => f.Region.GetMinY());

                var maxY = receptorDefinition.Profile + minY;

                var point1 = GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth * DimensionScaleX, maxY), metadata);
                var point2 = GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth * DimensionScaleX, minY), metadata);

                var dim = new LinearDim(RightDimensionPlane, point1, point2, new Point3D(_rightDimensionX * DimensionScaleX, maxY), DIMENSION_TEXT_HEIGHT)
                {
                    ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
                };

                if (_isMetric)
                {
                    dim.TextSuffix = " mm";
                }
                DimensionFractionOrDecimalFormat(dim);
                dim.TextLocation = elementPositionType.Outside;

                dim.Precision = DIMENSION_PRECISION;

                dim.LeftArrowhead = arrowheadType.ArrowTick;
                dim.RightArrowhead = arrowheadType.ArrowTick;
                dim.ArrowheadSize = ARROW_SIZE;
                dim.LayerName = "WBP_Dimensions";
                entities.Add(dim);
                IncrementRightDimensionStep();
            }
        }

        /// <summary>
        /// Adds heights on the right measured up from the chosen base to each distinct horizontal,
        /// plus the overall top of frame when that setting is on. Sill and head horizontals are
        /// excluded. Heights within entrances are shown only with entrance dimensions on. Other
        /// heights need ShowHeightDimensionsForHorizontals, except the overall height. Each
        /// dimension takes its own right row.
        /// </summary>
        private void DrawDaylightHeightFromBottomDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            var heights = new List<UniqueHorizontal>();

            var horizontals = metadata.Panels.SelectMany(p => p.Horizontals).Where(h => h.ParentCommandId != "SillHorizontal" && h.ParentCommandId != "HeadHorizontal").OrderBy(h => h.Y);
            foreach (var h in horizontals)
            {
                // Duplicates are found by exact equality of the raw Y, before the subframe offset
                // is taken off, so two horizontals at the same Y but with different offsets keep
                // only the first.
                var isUnique = true;
                foreach (var unique in heights)
                {
                    if (unique.Height == h.Y)
                    {
                        isUnique = false;
                    }
                }
                if (isUnique)
                {
                    var profileSubFrame = 0.0;

                    if (h.StartPanel.Entrance != null)
                    {
                        if (h.StartPanel.Entrance.IsSubframe)
                            profileSubFrame = h.StartPanel.Entrance.SubframeHeader.Profile;
                    }
                    heights.Add(new UniqueHorizontal(h.Y, h.StartPanel.IsPartOfEntrance, profileSubFrame));
                }
            }

            // Heights become relative to the subframe header: a horizontal at 84 in an entrance
            // whose header profile is 2 is dimensioned at 82.
            foreach (var uq in heights)
            {
                uq.Height -= uq.Offset;
            }

            // A sill with a profile and any height under 25 makes this method skip one right row
            // before drawing; a bulkhead skips another.
            if (metadata.SillReceptor?.Profile > 0)
            {
                if (heights.Any(h => h.Height < 25))
                {
                    IncrementRightDimensionStep();
                }
            }

            if (metadata.Panels.FindAll(p => p.BulkheadHeight > 0).Any())
            {
                IncrementRightDimensionStep();
            }


            var cs = GetFrameYExtents(metadata);
            var frameHeight = cs.maxY;


            if (_settings.ShowDimensionsForOverallHeight)
            {
                heights.Add(new UniqueHorizontal(frameHeight, false, 0, true));
            }

            foreach (var h in heights)
            {

                if (h.IsEntrance && !_settings.ShowDimensionsForEntrances)
                {
                    continue;
                }

                if (!(h.IsOverallHeight || h.IsEntrance || _settings.ShowHeightDimensionsForHorizontals))
                {
                    continue;
                }


                // The upper end is the elevation's right edge at the height; the lower end depends
                // on where heights start.
                var point1 = GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth * DimensionScaleX, h.Height), metadata);
                var caulkAdd = 0.0;
                // The base is 0, the bottom caulk joint, or the sub-sill trim plus the bottom
                // caulk. For example, caulk 0.5 and trim 1.25 put the base at 1.75.
                if (_settings.StartHorizontalHeightFrom == DimensionStartY.TopOfBottomCaulk)
                {
                    caulkAdd += metadata.CaulkJoints.Bottom;

                }
                else if (_settings.StartHorizontalHeightFrom == DimensionStartY.TopOfSubSill)
                {
                    caulkAdd += (metadata.SillReceptor?.Assembly?.VerticalTrim ?? 0) + metadata.CaulkJoints.Bottom;
                }
                var point2 = GetFirstIntersectingPointHorizontallyLeft(new Point3D(metadata.ActualRoughOpeningWidth * DimensionScaleX, 0 + caulkAdd), metadata);

                var dim = new LinearDim(RightDimensionPlane, point1, point2, new Point3D(_rightDimensionX * DimensionScaleX, h.Height / 2), DIMENSION_TEXT_HEIGHT)
                {
                    ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
                };

                if (_isMetric)
                {
                    dim.TextSuffix = " mm";
                }

                DimensionFractionOrDecimalFormat(dim);
                dim.TextLocation = elementPositionType.Inside;

                dim.Precision = DIMENSION_PRECISION;
                dim.LeftArrowhead = arrowheadType.ArrowTick;
                dim.RightArrowhead = arrowheadType.ArrowTick;
                dim.ArrowheadSize = ARROW_SIZE;
                dim.LayerName = "WBP_Dimensions";

                entities.Add(dim);

                if (h.IsEntrance)
                {
                    AddDimensionLabel(entities, dim, "Entrance");
                }
                if (h.IsOverallHeight)
                {
                    AddDimensionLabel(entities, dim, _settings.TopOfFrameDimensionLabel);
                }
                IncrementRightDimensionStep();


            }
            // One more step after the loop leaves an empty row beyond the last height dimension.
            IncrementRightDimensionStep();
        }

        /// <summary>
        /// Adds a left dimension, labelled with the frame label, for each distinct combination of
        /// panel top and bulkhead height that differs from the full opening. That means a nonzero
        /// bulkhead or a top below the rough opening height. Each span runs from the bulkhead
        /// height to the panel top at x 0, and each takes its own left row. Punched openings get
        /// none.
        /// </summary>
        private void DrawEditedPanelsDimensions(IList<Entity> entities, ElevationMetadata metadata)
        {
            if (metadata.IsPunchOpening)
            {
                return;
            }

            var groups = metadata.Panels.GroupBy(p => new { p.TopY, p.BulkheadHeight });

            foreach (var group in groups)
            {
                if (group.Key.BulkheadHeight != 0 || group.Key.TopY != metadata.RoughOpeningHeight)
                {
                    var topDim = new LinearDim(LeftDimensionPlane, new Point3D(0, group.Key.BulkheadHeight), new Point3D(0, group.Key.TopY), new Point3D(_leftDimensionX * DimensionScaleX, (group.Key.BulkheadHeight + group.Key.TopY) / 2), DIMENSION_TEXT_HEIGHT);

                    if (_isMetric)
                    {
                        topDim.TextSuffix = " mm";
                    }

                    DimensionFractionOrDecimalFormat(topDim);

                    topDim.Precision = DIMENSION_PRECISION;

                    topDim.LeftArrowhead = arrowheadType.ArrowTick;
                    topDim.RightArrowhead = arrowheadType.ArrowTick;
                    topDim.ArrowheadSize = ARROW_SIZE;
                    topDim.LayerName = "WBP_Dimensions";
                    entities.Add(topDim);

                    AddDimensionLabel(entities, topDim, _settings.FrameDimenionLabel);
                    IncrementLeftDimensionStep();
                }


            }
        }
        /// <summary>
        /// Adds the frame height on the left from the frame Y extents, with both ends moved onto
        /// the elevation's left edge. It goes on the next left row with the frame label.
        /// </summary>
        private void DrawFrameHeightDimension(IList<Entity> entities, ElevationMetadata metadata)
        {

            var cs = GetFrameYExtents(metadata);
            var frameMinY = cs.minY;
            var frameMaxY = cs.maxY;

            var frameMinYLine = GetFirstIntersectingPointHorizontallyRight(new Point3D(0, frameMinY), metadata);
            var frameMaxYLine = GetFirstIntersectingPointHorizontallyRight(new Point3D(0, frameMaxY), metadata);

            var frameHeightDimension = new LinearDim(LeftDimensionPlane, frameMinYLine, frameMaxYLine, new Point3D(_leftDimensionX * DimensionScaleX, (frameMinY + frameMaxY) / 2), DIMENSION_TEXT_HEIGHT)
            {
                ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
            };

            if (_isMetric)
            {
                frameHeightDimension.TextSuffix = " mm";
            }
            DimensionFractionOrDecimalFormat(frameHeightDimension);
            frameHeightDimension.Precision = DIMENSION_PRECISION;
            frameHeightDimension.LeftArrowhead = arrowheadType.ArrowTick;
            frameHeightDimension.RightArrowhead = arrowheadType.ArrowTick;
            frameHeightDimension.ArrowheadSize = ARROW_SIZE;
            frameHeightDimension.LayerName = "WBP_Dimensions";

            entities.Add(frameHeightDimension);
            AddDimensionLabel(entities, frameHeightDimension, _settings.FrameDimenionLabel);
            IncrementLeftDimensionStep();
        }
        /// <summary>
        /// Adds the rough opening height on the left from the elevation region's Y extents on the
        /// next left row. It is skipped when top and bottom caulk joints are both under 0.0001 and
        /// the frame height is shown.
        /// </summary>
        private void DrawRoughOpeningHeightDimension(IList<Entity> entities, ElevationMetadata metadata)
        {
            var caulkJoints = metadata.CaulkJoints;
            if (
                Math.Abs(caulkJoints.Top) < 0.0001
            &&
                Math.Abs(caulkJoints.Bottom) < 0.0001
            &&
                _settings.ShowDimensionsForFrame
                )
            {
                return;
            }
            var roughExtents = GetRoughOpeningYExtents(metadata);

            var roughMinY = roughExtents.minY;
            var roughMaxY = roughExtents.maxY;

            var roughMinYLine = GetFirstIntersectingPointHorizontallyRight(new Point3D(0, roughMinY), metadata);
            var roughMaxYLine = GetFirstIntersectingPointHorizontallyRight(new Point3D(0, roughMaxY), metadata);

            var dimRoughHeight = new LinearDim(LeftDimensionPlane, roughMinYLine, roughMaxYLine, new Point3D(_leftDimensionX * DimensionScaleX, (roughMinY + roughMaxY) / 2), DIMENSION_TEXT_HEIGHT)
            {
                ExtLineOffset = GAP_BETWEEN_ELEVATION_AND_DIMENSIONS
            };

            if (_isMetric)
            {
                dimRoughHeight.TextSuffix = " mm";
            }
            DimensionFractionOrDecimalFormat(dimRoughHeight);
            dimRoughHeight.Precision = DIMENSION_PRECISION;
            dimRoughHeight.LeftArrowhead = arrowheadType.ArrowTick;
            dimRoughHeight.RightArrowhead = arrowheadType.ArrowTick;
            dimRoughHeight.ArrowheadSize = ARROW_SIZE;
            dimRoughHeight.LayerName = "WBP_Dimensions";

            entities.Add(dimRoughHeight);
            AddDimensionLabel(entities, dimRoughHeight, _settings.RoughOpeningLabel);
            IncrementLeftDimensionStep();
        }

        /// <summary>
        /// Frame extents are read from the elevation region with caulk removed; it throws when that
        /// region isn't set. When the only panel is part of an entrance, the bottom is forced to 0.
        /// </summary>
        private (double minY, double maxY) GetFrameYExtents(ElevationMetadata metadata)
        {
            if (metadata.ElevationMinusCaulkRegion == null)
            {
                throw new InvalidOperationException("Cannot call this function without first setting the ElevationMinusCaulkRegion property");
            }

            var frameMinY = metadata.ElevationMinusCaulkRegion.GetMinY();

            if (metadata.Panels.Count == 1 && metadata.Panels.First().IsPartOfEntrance)
            {
                frameMinY = 0;
            }

            var frameMaxY = metadata.ElevationMinusCaulkRegion.GetMaxY();

            return (frameMinY, frameMaxY);
        }

        /// <summary>
        /// Rough opening extents are the full elevation region's Y range; it throws when that
        /// region isn't set.
        /// </summary>
        private (double minY, double maxY) GetRoughOpeningYExtents(ElevationMetadata metadata)
        {
            if (metadata.ElevationRegion == null)
            {
                throw new InvalidOperationException("Cannot call this function without first setting the ElevationRegion property");
            }
            var roMinY = metadata.ElevationRegion.GetMinY();
            var roMaxY = metadata.ElevationRegion.GetMaxY();
            return (roMinY, roMaxY);
        }

        /// <summary>
        /// Export drawings carry the label inside the dimension's text; screen drawings get a
        /// separate Text entity, so the label and the dimension can be handled apart.
        /// </summary>
        private void AddDimensionLabel(IList<Entity> entities, LinearDim dimension, string label)
        {
            if (drawingForExport)
            {
                AddDimensionLabelAsSuffix(dimension, label);
            }
            else
            {
                AddDimensionLabelAsSeparateTextEntity(entities, dimension, label);
            }
        }

        // For applications that don't support them as mtext
        private void AddDimensionLabelAsSuffix(LinearDim dimension, string label)
        {
            // Assigning TextSuffix replaces whatever suffix the dimension held, such as " mm" or
            // the inch mark, with the label.
            dimension.TextSuffix = $"\\X{label}";
        }

        /// <summary>
        /// Places the label one unit from the dimension line toward the elevation, along the
        /// negative Y axis of the dimension's plane. The text uses the same plane and text height,
        /// centred on the baseline.
        /// </summary>
        private void AddDimensionLabelAsSeparateTextEntity(IList<Entity> entities, LinearDim dimension, string label)
        {
            // The axis is cloned before Negate so the plane's own axis isn't changed.
            var direction = (Vector3D)dimension.Plane.AxisY.Clone();
            direction.Negate();

            var midPoint = dimension.DimLinePosition + (direction * 1);
            var text = new Text(dimension.Plane, midPoint, label, DIMENSION_TEXT_HEIGHT)
            {
                Alignment = Text.alignmentType.BaselineCenter,

                LayerName = "WBP_Dimensions"
            };
            entities.Add(text);
        }

        /// <summary>
        /// Numbers panels 1, 2, 3 ... in list order with text height 5, at each panel's horizontal
        /// centre and y = -10 below the elevation; the description block sits lower at -20.
        /// </summary>
        private void DrawPanelNumbers(IList<Entity> entities, ElevationMetadata metadata)
        {
            var index = 0;
            foreach (var p in metadata.Panels)
            {
                ++index;
                var x = p.X + (p.Width / 2);
                var y = -10;

                var drawY = y;

                var text = new Text(x, drawY, index.ToString(), 5)
                {
                    LayerName = "WBP_PanelNumbers"
                };

                entities.Add(text);
            }
        }

        /// <summary>
        /// Draws adaptors and stops. Each adaptor with HasAdaptor becomes a two-point line on
        /// WBP_Adaptor, and missing points then throw. When the system's SSG adaptor is full width,
        /// each SSG vertical's adaptor runs become closed rectangles across the vertical's profile,
        /// between the two Y values of each run. Then each lite's bottom, top, left and right stops
        /// are outlined on WBP_Stop, with the stop object as EntityData.
        /// </summary>
        private void DrawStopsAndAdapters(List<Entity> entities, ElevationMetadata metadata)
        {
            foreach (var g in metadata.Adaptors)
            {
                if (g.HasAdaptor)
                {
                    var p1 = g.AdapterP1;
                    var p2 = g.AdapterP2;

                    if (p1 == null || p2 == null)
                    {
                        throw new NullReferenceException("MetaGlazing adapter points are null but were expected because HasAdaptor is true.");
                    }

                    var line = new LinearPath(new List<Point3D>(new Point3D[] { new Point3D(p1.X, p1.Y), new Point3D(p2.X, p2.Y) }))
                    {
                        LayerName = "WBP_Adaptor"
                    };
                    entities.Add(line);
                }
            }

            if (metadata.FramingSystem != null && metadata.FramingSystem.VerticalSsgAdaptorIsFullWidth)
            {
                foreach (var vertical in metadata.Verticals)
                {
                    // SSG verticals will just share 1 color.
                    if (vertical.Assembly is VerticalAssembly verticalAssembly && verticalAssembly.IsSsg)
                    {
                        foreach (var adaptor in vertical.AdaptorRuns)
                        {
                            var line = new LinearPath(new List<Point3D>(new Point3D[] { new Point3D(vertical.X, adaptor.Item1), new Point3D(vertical.X, adaptor.Item2), new Point3D(vertical.X + vertical.Profile, adaptor.Item2), new Point3D(vertical.X + vertical.Profile, adaptor.Item1), new Point3D(vertical.X, adaptor.Item1) }))
                            {
                                LayerName = "WBP_Adaptor"
                            };
                            entities.Add(line);
                        }
                    }
                }
            }

            foreach (var l in metadata.Lites)
            {
                var stop = l.Stops;
                if (stop.HasBottom && stop.BottomStopPoints != null)
                {
                    var outline = stop.BottomStopPoints.Region.GetOutline();

                    var lines = new LinearPath(outline)
                    {
                        LayerName = "WBP_Stop",
                    };
                    if (stop.IsExcluded)
                    {
                        ApplyExcludeStyle(lines);
                    }
                    lines.EntityData = stop;

                    entities.Add(lines);
                }
                // The top stop can be split into several fragments, each outlined separately; the
                // other sides use a single region.
                if (stop.HasTop && stop.TopStopFragments.Count > 0)
                {
                    foreach (var fragment in stop.TopStopFragments)
                    {
                        var outline = fragment.Region.GetOutline();

                        var lines = new LinearPath(outline)
                        {
                            LayerName = "WBP_Stop",
                        };
                        if (stop.IsExcluded)
                        {
                            ApplyExcludeStyle(lines);
                        }
                        lines.EntityData = stop;

                        entities.Add(lines);
                    }
                }
                if (stop.HasLeft && stop.LeftStopPoints != null)
                {
                    var outline = stop.LeftStopPoints.Region.GetOutline();

                    var lines = new LinearPath(outline)
                    {
                        LayerName = "WBP_Stop"
                    };
                    if (stop.IsExcluded)
                    {
                        ApplyExcludeStyle(lines);
                    }
                    lines.EntityData = stop;

                    entities.Add(lines);
                }
                if (stop.HasRight && stop.RightStopPoints != null)
                {
                    var outline = stop.RightStopPoints.Region.GetOutline();

                    var lines = new LinearPath(outline)
                    {
                        LayerName = "WBP_Stop"
                    };
                    if (stop.IsExcluded)
                    {
                        ApplyExcludeStyle(lines);
                    }
                    lines.EntityData = stop;

                    entities.Add(lines);
                }
            }
        }

        /// <summary>
        /// Sets Z of every point in the array to value, 0.0001 by default, changing the points in
        /// place.
        /// </summary>
        private void PullForward(Point3D[] outline, double value = .0001)
        {
            foreach (var p in outline)
            {
                p.Z = value;
            }
        }

        /// <summary>
        /// Maps a fill pattern to a hatch pattern name. NotAssigned is first replaced by the
        /// settings' pattern; any value without a case, including NotAssigned still coming from
        /// settings, becomes "SOLID". "OUTLINE" is a marker that callers test to leave out the
        /// hatch.
        /// </summary>
        private string PatternName(FillPatterns fill)
        {
            if (fill == FillPatterns.NotAssigned)
            {
                fill = _settings.GlassPattern;
            }

            switch (fill)
            {
                case FillPatterns.Solid:
                    return "SOLID";
                case FillPatterns.CrossHatch:
                    return "CrossHatchPattern";
                case FillPatterns.Diagonal:
                    return "DiagonalPattern";
                case FillPatterns.Dotted:
                    return "DotPattern";
                case FillPatterns.Outline:
                    return "OUTLINE";
            }
            return "SOLID";
        }

        /// <summary>
        /// Fills the settings' description template and places it as wrapped white text below the
        /// elevation on WBP_ElevationDescription. It throws when the elevation isn't in the job.
        /// With no matching framing system the system name becomes "Punched Opening". {CurrentDate}
        /// uses the local short date format.
        /// </summary>
        private void AddFramingSystemDetails(List<Entity> entities, ElevationMetadata metadata, Job job)
        {
            var elevation = job.Elevations.FirstOrDefault(e => e.Id == metadata.ElevationId);

            if (elevation == null)
            {
                throw new InvalidOperationException($"Elevation with Id '{metadata.ElevationId}' not found in job.");
            }

            var elevationCode = elevation.Code;
            var elevationQuantity = elevation.Quantity;
            var framingSystemDescription = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId)?.Description ?? "Punched Opening";
            var finish = metadata.FramingSystemColor;
            var jobName = job?.Name;
            var elevationName = elevation.Name;
            const string placeholder = "{Code}";
            const string placeholder2 = "{Quantity}";
            const string placeholder3 = "{FramingSystem}";
            const string placeholder4 = "{Finish}";
            const string placeholder5 = "{JobName}";
            const string placeholder6 = "{ElevationName}";
            const string placeholder7 = "{CurrentDate}";
            var currentDate = DateTime.Now.ToShortDateString();
            var resultString = _settings.ElevationDescriptionFormat;
            resultString = resultString.Replace(placeholder, elevationCode);
            resultString = resultString.Replace(placeholder2, elevationQuantity.ToString());
            resultString = resultString.Replace(placeholder3, framingSystemDescription);
            resultString = resultString.Replace(placeholder4, finish);
            resultString = resultString.Replace(placeholder5, jobName);
            resultString = resultString.Replace(placeholder6, elevationName);
            resultString = resultString.Replace(placeholder7, currentDate);

            double xLocation;
            // Narrow openings get a 100-wide text box starting left of the opening: width 80 gives
            // x -10. Wider ones start at an eighth of the width with a box three quarters as wide,
            // so width 200 gives x 25 and a 150-wide box.
            xLocation = metadata.ActualRoughOpeningWidth <= 100 ? (metadata.ActualRoughOpeningWidth - 100) / 2 : metadata.ActualRoughOpeningWidth / 8;

            var wideOpeningTextWidth = (metadata.ActualRoughOpeningWidth * .75);

            var textWidth = metadata.ActualRoughOpeningWidth <= 100 ? 100 : wideOpeningTextWidth;

            int yLocation = -20;

            var text1 = new MultilineText(xLocation, yLocation, resultString, textWidth, 2.75, 5)
            {
                Wrap = true,
                Color = Color.White,
                Alignment = Text.alignmentType.BaselineCenter,
                ColorMethod = colorMethodType.byLayer,
                LayerName = "WBP_ElevationDescription"
            };

            entities.Add(text1);
        }

        private void IncrementLeftDimensionStep()
        {
            _leftDimensionX -= DIMENSION_STEP_SPACING;
        }
        private void IncrementRightDimensionStep()
        {
            _rightDimensionX += DIMENSION_STEP_SPACING;
        }

        private void IncrementTopDimensionStep()
        {
            _topDimensionY += DIMENSION_STEP_SPACING;
        }

        /// <summary>
        /// Architectural units when fractions are on; otherwise decimal, with an inch mark suffix
        /// unless metric. Callers that set " mm" do it before this, and the metric branch leaves
        /// the suffix alone.
        /// </summary>
        private void DimensionFractionOrDecimalFormat(LinearDim dimension)
        {
            if (_isFraction)
            {
                dimension.LinearDimensionUnits = linearDimensionUnitsType.Architectural;
            }
            else
            {
                dimension.LinearDimensionUnits = linearDimensionUnitsType.Decimal;

                if (!_isMetric)
                {
                    dimension.TextSuffix = "\"";
                }
            }
        }

        /// <summary>
        /// Chooses the side of a leader for its text from the direction of the last segment.
        /// Vertices are regenerated with tolerance 0.1 when not yet built. With at least three
        /// vertices, a last segment whose direction angle is approximately π, pointing toward -X,
        /// gives Left. Every other case, including two-point leaders, gives Right.
        /// </summary>
        public static Side GetSideOfLeaderWhereTextShouldBe(LinearPath path)
        {
            if (path.Vertices == null)
            {
                path.Regen(0.1);
            }

            if (path.Vertices != null && path.Vertices.Count() > 2)
            {
                var lastVertex = path.Vertices.Last();
                var secondLastVertex = path.Vertices[path.Vertices.Count() - 2];
                var line = new Line(secondLastVertex, lastVertex);
                // The only reason this works is because we are dealing with angles, and multiples of PI.
                if (MathEx.AreApproximatelySame(line.Direction.Angle, Math.PI))
                {
                    return Side.Left;
                }
                else
                {
                    return Side.Right;
                }
            }
            else
            {
                return Side.Right;
            }
        }
    }
}
