/*
 * Turns an elevation's framing metadata into glass lites and their glazing adaptors, writing
 * everything into the shared ElevationMetadata. DefineLites carves daylight opening regions out of
 * the elevation-minus-caulk region by subtracting back member, head receptor and sill receptor
 * regions. It then pairs each panel's stacked horizontals with those regions, computes glass bites
 * from the neighbouring framing, numbers rows and columns, applies glass commands and labels the
 * lites. The later passes read what earlier ones stored on each lite:
 * CreateLiteRegionFromDaylightOpeningRegion, CreatePointsForLites and DetermineNonRectangularLites
 * use the DaylightOpeningRegion or LiteRegion already set. DefineGlazing builds per-edge or
 * continuous vertical adaptors, and SpliceContinuousAdaptors then splits the vertical adaptors
 * already in _metadata.Adaptors at splice positions.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Core.Metadata.Generators
{
    /// <summary>
    /// Holds no results of its own: every pass reads and mutates the ElevationMetadata given to the
    /// constructor, so one instance works on one elevation.
    /// </summary>
    public class LiteGenerator
    {
        /// <summary>
        /// Shared input and output of every pass; lites, adaptors, errors and job glass are all
        /// appended here.
        /// </summary>
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        /// <summary>
        /// May be null; most reads fall back to zero, false or null glazing options when it is.
        /// </summary>
        private FramingSystem _framingSystem;
        private SharedGenerator _sharedGenerator;
        private Job _job;
        /// <summary>
        /// Checked once per region pair in ChopUpRegions, the most expensive loop here, so a
        /// cancelled request stops with OperationCanceledException.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        public LiteGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata, Job job, CancellationToken cancellationToken)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
            _sharedGenerator = new SharedGenerator();
            _job = job;
            this._cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Assigns a region to a panel by its left edge only, using a half-open range [panel.X,
        /// panel.X + Width) after rounding both sides to a 64th. With panel X = 10 and Width = 30,
        /// a region starting at 40 goes to the next panel, so a region on a shared boundary lands
        /// in exactly one panel.
        /// </summary>
        private List<Region> GetDayLightOpeningRegionsInPanel(List<Region> daylightOpeningRegions, MetaPanel panel)
        {
            var regionsInPanel = new List<Region>();
            var rightXPanel = MathEx.RoundTo64th(panel.X + panel.Width);
            foreach (var region in daylightOpeningRegions)
            {
                var regionMinX = MathEx.RoundTo64th(region.GetMinX());
                if (regionMinX < MathEx.RoundTo64th(panel.X) || regionMinX >= rightXPanel)
                {
                    continue;
                }

                regionsInPanel.Add(region);
            }

            regionsInPanel.OrderBy(r => r.Vertices.Min(v => v.Y));

            return regionsInPanel;
        }

        /// <summary>
        /// For each panel, walks consecutive pairs of horizontals from the bottom up and creates a
        /// lite in each gap where a daylight opening region starts on top of the lower horizontal.
        /// Door header and transom header handling decides which horizontals take part.
        /// </summary>
        internal void DefineLites()
        {
            // All daylight opening regions for the whole elevation are built once and then
            // filtered per panel.
            var dlos = CreateLiteRegions();
            foreach (var panel in _metadata.Panels)
            {
                var panelDlos = GetDayLightOpeningRegionsInPanel(dlos, panel);

                // Transom headers are removed here and only re-added at the end by the next steps,
                // so a door's header always closes the last gap after the Y-sorted rails.
                var horizontals = panel.Horizontals.Where(h => h.Assembly.Type != AssemblyType.TransomHeader).ToList();
                horizontals = horizontals.OrderBy(h => h.Y).ToList();
                // Only the first transom header or header component found in the panel is
                // appended.
                var dlh = panel.Horizontals.FirstOrDefault(h => h.Assembly.Type == AssemblyType.TransomHeader || h.Assembly.Type == AssemblyType.HeaderComponent);

                if (dlh != null)//for doors only
                    horizontals.Add(dlh);

                // Stops at Count - 1 because each step needs the horizontal above; a panel with
                // fewer than two horizontals creates no lites.
                for(var i = 0; i < horizontals.Count - 1; i++)
                {
                    var horizontal = horizontals[i];
                    var nextHorizontal = horizontals[i +  1];
                    // A lite sits on the top face of the lower horizontal; with Y = 0 and Profile
                    // = 2, the matching region must have its lowest vertex at Y = 2.
                    var topYCurrentHorizontal = (horizontal.Y + horizontal.Profile);

                    //lets find left vertical
                    MetaVertical leftVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == panel.Number - 1);
                    //lets find right vertical
                    MetaVertical rightVertical = _metadata.Verticals.FirstOrDefault(v => v.VerticalNumber == panel.Number);

                    // Starts with the own panel; widened below when the opening spans several
                    // panels.
                    List<int> panelNumbersAcross = new List<int> { panel.Number };

                    // Matches the opening by its lowest Y against the top of the lower horizontal
                    // within the approximate-equality tolerance; when nothing matches, no lite is
                    // created for this gap.
                    var dlo = panelDlos.FirstOrDefault(r => MathEx.AreApproximatelySame(r.Vertices.Min(v => v.Y), topYCurrentHorizontal));
                    double liteWidth = panel.Width;

                    double bottomVerticalGlassBite, topVerticalGlassBite, leftHorizontalGlassBite, rightHorizontalGlassBite;
                    MetaLite lite;

                    if (dlo != null)
                    {
                        var bottomLine = dlo.GetTopBottomPoints().Item2;
                        // Width is the length of the region's bottom edge from its first to its
                        // last point, not the panel width set above.
                        liteWidth = bottomLine.First().DistanceTo(bottomLine.Last());
                        // When the bottom edge ends at another vertical's X, the opening crosses
                        // intermediate verticals and that vertical becomes the right one. For
                        // panel 2 ending at vertical 4, the loop below adds panels 3 and 4, giving
                        // panel numbers {2, 3, 4}.
                        var bottomRightVertical = _metadata.Verticals.FirstOrDefault(v => MathEx.AreApproximatelySame(v.X, bottomLine.Last().X));
                        if(bottomRightVertical != null){
                            rightVertical = bottomRightVertical;
                            if(rightVertical.VerticalNumber > panel.Number)
                                for (int i2 = panel.Number + 1; i2 <= rightVertical.VerticalNumber; i2++)
                                    panelNumbersAcross.Add(i2);
                        }

                        bottomVerticalGlassBite = 0;
                        topVerticalGlassBite = 0;
                        // Bottom and top bites come from the lower horizontal and the one above
                        // it; left and right bites come from the verticals resolved above.
                        SetVerticalGlassBite(panel, horizontal, nextHorizontal, out bottomVerticalGlassBite, out topVerticalGlassBite);
                        leftHorizontalGlassBite = 0;
                        rightHorizontalGlassBite = 0;
                        SetHorizontalGlassBite(panel, horizontal, leftVertical, rightVertical, ref leftHorizontalGlassBite, ref rightHorizontalGlassBite);

                        // X is the region's left edge and Y the top of the lower horizontal;
                        // height is the region's bounding-box height. The horizontal above becomes
                        // TopHorizontal and the lower one BottomHorizontal. CreateMetaLite returns
                        // null for a non-positive height and then adds nothing.
                        lite = CreateMetaLite(panelNumbersAcross, dlo.GetMinX(), topYCurrentHorizontal, liteWidth, dlo.GetMaxY() - dlo.GetMinY(), false, bottomVerticalGlassBite, topVerticalGlassBite, leftHorizontalGlassBite, rightHorizontalGlassBite, nextHorizontal, horizontal, dlo);
                        if(lite != null)
                        {
                            lite.LeftVertical = leftVertical;
                            lite.RightVertical = rightVertical;
                        }
                    }
                }
            }
            // Must run before SetLitesGlass, which finds lites by RowIndex and, for older
            // commands, ColumnIndex.
            SetLitesRowsAndColumnIndex();
            // Resolves each lite's GlassProduct from the command-assigned ProductId.
            SetLitesGlass();
            //lets assign used glass products
            foreach (var product in _job.GlassProducts)
            {
                _metadata.JobGlass.Add(product);
            }
            // Runs last so labels reflect the final set of lites.
            SetLitesLocationLabels();
        }

        /// <summary>
        /// Grows each daylight opening into the full glass outline by pushing its edges out by the
        /// four glass bites, and stores the result as LiteRegion. Door leaf lites and lites without
        /// an opening region keep LiteRegion unset.
        /// </summary>
        internal void CreateLiteRegionFromDaylightOpeningRegion()
        {
            foreach (var lite in _metadata.Lites)
            {
                if(lite.DaylightOpeningRegion != null && !lite.IsDoorLeafLite)
                {
                    var liteReg = GeneratorHelpers.ExpandPoints(lite.DaylightOpeningRegion, lite.TopGlassBite, lite.BottomGlassBite, lite.LeftGlassBite, lite.RightGlassBite, _metadata.ErrorCircles);
                    // A region without computed vertices is regenerated at a 0.01 tolerance so
                    // later passes can read Vertices and the bounding box.
                    if (liteReg.Vertices == null)
                    {
                        liteReg.Regen(0.01);
                    }
                    lite.LiteRegion = liteReg;
                }
            }
        }

        /// <summary>
        /// Gives each lite that has no corner points four points spanning its rough opening.
        /// </summary>
        public void CreatePointsForLites()
        {
            // Lites that already carry points are left untouched, so calling this again does not
            // duplicate points.
            var litesWithoutPoints = _metadata.Lites.Where(l => l.LitePoints == null || l.LitePoints.Count() == 0);
            foreach(var lite in litesWithoutPoints)
            {
                var startPoints = new List<Point3D>();
                var endPoints = new List<Point3D>();
                double RoughOpeningY, RoughOpeningX, RoughOpeningWidth, RoughOpeningHeight;

                // Without a LiteRegion, the opening is the lite rectangle grown by its bites. With
                // X = 10, Width = 30 and both side bites 0.5, X becomes 9.5 and width 31.
                if (lite.LiteRegion == null)
                {
                    RoughOpeningY = lite.Y - lite.BottomGlassBite;
                    RoughOpeningX = lite.X - lite.LeftGlassBite;
                    RoughOpeningWidth = lite.Width + lite.LeftGlassBite + lite.RightGlassBite;
                    RoughOpeningHeight = lite.Height + lite.TopGlassBite + lite.BottomGlassBite;
                }
                else
                {
                    // With a LiteRegion, its bounding box is used, so a sloped or non-rectangular
                    // outline is reduced to its enclosing rectangle.
                    RoughOpeningY = lite.LiteRegion.BoxMin.Y;
                    RoughOpeningX = lite.LiteRegion.BoxMin.X;
                    RoughOpeningWidth = lite.LiteRegion.BoxSize.X;
                    RoughOpeningHeight = lite.LiteRegion.BoxSize.Y;
                }

                // CreateDimensionPoints must fill at least two start and two end points; the lite
                // stores them in the order start 0, end 0, end 1, start 1.
                _sharedGenerator.CreateDimensionPoints(startPoints, endPoints, RoughOpeningX, RoughOpeningY, RoughOpeningX + RoughOpeningWidth, RoughOpeningY + RoughOpeningHeight);

                lite.LitePoints.Add(startPoints[0]);
                lite.LitePoints.Add(endPoints[0]);
                lite.LitePoints.Add(endPoints[1]);
                lite.LitePoints.Add(startPoints[1]);
            }

        }
        /// <summary>
        /// Builds adaptors for every lite. In continuous mode, the vertical adaptors are made per
        /// vertical first, and the per-lite pass then adds only top and bottom ones.
        /// </summary>
        internal void DefineGlazing()
        {
            // A missing framing system counts as non-continuous.
            var verticalAdaptorsAreContinuous = _framingSystem?.IsVerticalAdaptorContinuous ?? false;
            if (verticalAdaptorsAreContinuous)
            {
                ApplyContinouousVerticalAdaptors();
            }

            foreach (var lite in _metadata.Lites)
            {
                DefineGlazingForLite(lite, verticalAdaptorsAreContinuous);
            }
        }

        /// <summary>
        /// Runs the continuous grouping for both faces of every vertical and appends the collected
        /// adaptors to the metadata in one batch at the end.
        /// </summary>
        private void ApplyContinouousVerticalAdaptors()
        {
            if (_framingSystem == null)
            {
                return;
            }

            // Vertical adaptor ATD passed to every continuous adaptor created below.
            double vATD = _framingSystem.VerticalAdatporATD;

            var listAdaptors = new List<MetaGlazing>();
            foreach (var vertical in _metadata.Verticals)
            {
                // SSG status decides between SSG and regular glazing options and whether a
                // full-width SSG adaptor is applied to the vertical itself.
                var isSSG = IsVerticalSSG(vertical);
                ApplyContinouousVerticalAdaptorsToOneSide(vertical, ref listAdaptors, vATD, Side.Left, isSSG);
                ApplyContinouousVerticalAdaptorsToOneSide(vertical, ref listAdaptors, vATD, Side.Right, isSSG);
            }

            _metadata.Adaptors.AddRange(listAdaptors);
        }

        /// <summary>
        /// Collects an AdaptorRun for every non-door-leaf lite that touches the vertical and whose
        /// touching edge is exactly vertical. Lites on the vertical's left use the last top and
        /// bottom points, and lites on its right use the first ones.
        /// </summary>
        private void ApplyFullWidthContinouousVerticalAdaptor(MetaVertical vertical, double vATD)
        {
            var adaptorRuns = new List<LiteGenerator.AdaptorRun>();
            foreach (var lite in _metadata.Lites.Where(l => l.RightVertical == vertical && !l.IsDoorLeafLite).OrderBy(l => l.Y).ToList())
            {
                var glassThickness = lite.GlassProduct?.Thickness ?? _framingSystem.GlassThickness;
                var angle = lite.TopPoints.Count == 0 || lite.BottomPoints.Count == 0 ? 0 : new Vector3D(lite.BottomPoints.Last(), lite.TopPoints.Last()).Angle;
                // The point-count check comes before constructing AdaptorRun, whose constructor
                // throws when either point list is empty.
                if(lite.TopPoints.Count != 0 && lite.BottomPoints.Count != 0 && MathEx.AreApproximatelySame(angle, Math.PI/2)){
                    var r = new AdaptorRun(lite, glassThickness, Side.Left);
                    adaptorRuns.Add(r);
                }
            }
            //right side
            foreach (var lite in _metadata.Lites.Where(l => l.LeftVertical == vertical && !l.IsDoorLeafLite).OrderBy(l => l.Y).ToList())
            {
                var glassThickness = lite.GlassProduct?.Thickness ?? _framingSystem.GlassThickness;
                var angle = lite.TopPoints.Count == 0 || lite.BottomPoints.Count == 0 ? 0 : new Vector3D(lite.BottomPoints.First(), lite.TopPoints.First()).Angle;
                if (lite.TopPoints.Count != 0 && lite.BottomPoints.Count != 0 && MathEx.AreApproximatelySame(angle, Math.PI / 2))
                {
                    var r = new AdaptorRun(lite, glassThickness, Side.Right);
                    adaptorRuns.Add(r);
                }
            }
        }

        /// <summary>
        /// Walks the lites along one face of a vertical from the bottom up and merges stacked lites
        /// into a single continuous adaptor. A run closes when the stack breaks, when the side edge
        /// isn't vertical, or when the glass thickness changes. Side.Left selects lites whose right
        /// vertical is this one, and Side.Right selects lites whose left vertical is this one.
        /// </summary>
        private void ApplyContinouousVerticalAdaptorsToOneSide(MetaVertical vertical, ref List<MetaGlazing> listAdaptors, double vATD, Side side, bool isSSG)
        {
            List<MetaLite> collectionsOfLitesToApplyContinuousAdaptors;
            if (side == Side.Left)//if we want to work on vertical's right
            {
                collectionsOfLitesToApplyContinuousAdaptors = _metadata.Lites.Where(l => l.RightVertical == vertical && !l.IsDoorLeafLite).OrderBy(l => l.Y).ToList();
            }
            else
            {
                collectionsOfLitesToApplyContinuousAdaptors = _metadata.Lites.Where(l => l.LeftVertical == vertical && !l.IsDoorLeafLite).OrderBy(l => l.Y).ToList();
            }

            double? topY = null;
            double? bottomY = null;
            double xOfFirstLite = 0;

            //Lets create groups
            for (int i = 0; i < collectionsOfLitesToApplyContinuousAdaptors.Count; i++)
            {
                var lite = collectionsOfLitesToApplyContinuousAdaptors[i];
                var nextLite = i + 1 < collectionsOfLitesToApplyContinuousAdaptors.Count ? collectionsOfLitesToApplyContinuousAdaptors[i + 1] : null;
                var glassThickness = lite.GlassProduct?.Thickness ?? _framingSystem.GlassThickness;
                // The glazing option is looked up per lite by glass thickness, so the adaptor gets
                // the option of the lite being processed when the run closes.
                var tempGlazingOption = isSSG ? _framingSystem.SsgGlazingOptions.FirstOrDefault(go => go.GlassThickness == glassThickness) :
                    _framingSystem.GlazingOptions.FirstOrDefault(go => go.GlassThickness == glassThickness);
                var consider = false;

                //determine if we need to break collection down!!!
                if (lite.LiteRegion == null)
                {
                    consider = true;
                }

                var liteRegion = lite.LiteRegion?.GetTopBottomPoints();
                var liteTopPoints = liteRegion?.Item1;
                var liteBottomPoints = liteRegion?.Item2;

                if (liteTopPoints == null || liteBottomPoints == null || liteTopPoints.Count == 0 || liteBottomPoints.Count == 0)
                {
                    consider = true;
                }
                else
                {
                    // Picks the bottom and top points on the side that faces the vertical: the
                    // last points for lites left of it and the first points for lites right of it.
                    var DeltaSideStart = side == Side.Left ? liteBottomPoints.Last() : liteBottomPoints.First();
                    var DeltaSideEnd = side == Side.Left ? liteTopPoints.Last() : liteTopPoints.First();
                    // A sloped side edge closes any open run without adding this lite to it.
                    if (!MathEx.AreApproximatelySame(new Vector3D(DeltaSideStart, DeltaSideEnd).Angle, Math.PI / 2))
                        consider = true;
                    else{
                        if (!topY.HasValue)
                        {
                            // Despite its name, topY holds the run's lower end: the first lite's Y
                            // minus its bottom bite. The X is the lite edge against the vertical,
                            // which is its right edge (X + Width) for Side.Left.
                            topY = lite.Y - lite.BottomGlassBite;
                            xOfFirstLite = side == Side.Left ? lite.X + lite.Width : lite.X;
                        }
                        // Extended with each lite, so when the run closes this is the top of the
                        // last lite's side edge.
                        bottomY = DeltaSideEnd.Y;
                        // The next lite continues the run only if it starts exactly at this lite's
                        // top plus the top horizontal's profile. With Y = 2, Height = 40 and
                        // profile 2, the next lite must have Y = 44. The comparison is exact, with
                        // no tolerance.
                        if (nextLite == null || (lite.Y + lite.Height + (lite.TopHorizontal?.Profile ?? 0)) != nextLite.Y)
                        {
                            consider = true;
                        }
                        else if (nextLite != null)
                        {
                            var nextliteThickness = nextLite.GlassProduct?.Thickness ?? _framingSystem.GlassThickness;
                            if ((lite.Y + lite.Height + (lite.TopHorizontal?.Profile ?? 0)) == nextLite.Y)
                            {
                                // Stacked lites with different glass thickness need different
                                // glazing options, so the run is split there.
                                if (nextliteThickness != glassThickness)
                                    consider = true;
                            }
                        }
                    }
                }
                // Both ends must be set, so a closing condition hit before any run started creates
                // nothing.
                if(topY.HasValue && bottomY.HasValue && consider)
                {
                    // The adaptor is tied to a new MetaLite that carries only a location label
                    // built from the vertical number, rather than to any real lite of the run.
                    var daylightOpeningLite = new MetaLite
                    {
                        LocationLabel = $"v{vertical.VerticalNumber}"
                    };

                    // Runs from the lower end to the upper end at the lite edge X; the last
                    // argument records which face it belongs to.
                    var glazingForGrout = new MetaGlazing(daylightOpeningLite, new Point3D(xOfFirstLite, topY.Value), new Point3D(xOfFirstLite, bottomY.Value), side == Side.Left ? "left" : "right")
                    {
                        GlazingOption = tempGlazingOption
                    };
                    glazingForGrout.SetAdapterAddToDaylight(vATD);
                    // For a full-width SSG adaptor system on an SSG vertical, the adaptor is
                    // applied to the vertical itself instead of being listed.
                    if(glazingForGrout.HasAdaptor && _framingSystem?.VerticalSsgAdaptorIsFullWidth == true && isSSG)
                    {
                        vertical.ApplyAdapter(glazingForGrout.AdapterP1, glazingForGrout.AdapterP2);
                        vertical.GlazingOption = tempGlazingOption;
                    }
                    else
                        listAdaptors.Add(glazingForGrout);

                    // Resets so the next qualifying lite starts a new run.
                    topY = null;
                    bottomY = null;
                    xOfFirstLite = 0;
                }
            }
        }
        /// <summary>
        /// Treats both framing system assemblies and door frame assemblies as SSG when their flag
        /// is set; any other assembly type is not SSG.
        /// </summary>
        private bool IsVerticalSSG(MetaVertical vertical)
        {
            if (vertical.Assembly is FramingSystemComponent framingASsembly)
            {
                return framingASsembly.IsSsg;
            }

            if (vertical.Assembly is DoorFrameComponent dat)
            {
                return dat.IsSsg;
            }
            return false;
        }

        /// <summary>
        /// Creates adaptor glazings along every top and bottom segment of a lite's daylight
        /// opening, and along its left and right edges unless vertical adaptors are continuous.
        /// Door leaf lites get none.
        /// </summary>
        private void DefineGlazingForLite(MetaLite lite, bool verticalAdaptorsAreContinuous)
        {
            if (lite.IsDoorLeafLite)
            {
                return;
            }

            var leftVertical = lite.LeftVertical;
            var rightVertical = lite.RightVertical;
            // Unlike IsVerticalSSG, only framing system assemblies count as SSG here.
            var leftSSG = leftVertical.Assembly is FramingSystemComponent leftCadFraming && leftCadFraming.IsSsg;
            var rightSSG = rightVertical.Assembly is FramingSystemComponent rightCadFraming && rightCadFraming.IsSsg;
            GlazingOption temp_glazingOption = null;
            GlazingOption temp_ssgGlazingOption = null;
            // Without a glass product the framing system's default thickness selects the options;
            // without a framing system both options stay null.
            if (lite.GlassProduct == null)
            {
                temp_glazingOption = _framingSystem?.GlazingOptions.FirstOrDefault(go => go.GlassThickness == _framingSystem.GlassThickness);
                temp_ssgGlazingOption = _framingSystem?.SsgGlazingOptions.FirstOrDefault(go => go.GlassThickness == _framingSystem.GlassThickness);
            }
            else
            {
                temp_glazingOption = _framingSystem?.GlazingOptions.FirstOrDefault(go => go.GlassThickness == lite.GlassProduct.Thickness);
                temp_ssgGlazingOption = _framingSystem?.SsgGlazingOptions.FirstOrDefault(go => go.GlassThickness == lite.GlassProduct.Thickness);
            }
            
            // Lites without a daylight opening region get no adaptors from this method.
            if (lite.DaylightOpeningRegion != null)
            {
                var hATD = _framingSystem?.HorizontalAdaptorATD ?? 0;
                //create adaptor for top and bottom
                var topAndBottom = lite.DaylightOpeningRegion.GetTopBottomPoints();
                var topLine = topAndBottom.Item1;
                var bottomLine = topAndBottom.Item2;

                var vATD = _framingSystem?.VerticalAdatporATD ?? 0;

                var topLeft = topLine.First();
                var bottomLeft = bottomLine.First();
                var topRight = topLine.Last();
                var bottomRight = bottomLine.Last();

                // One adaptor per top segment, so a top edge with three points, as on a peaked
                // lite, yields two top adaptors.
                for (int i = 1; i < topLine.Count; i++)
                {
                    var tempTL = topLine[i - 1];
                    var tempTR = topLine[i];
                    var glazingForTopAdaptor = new MetaGlazing(lite, tempTL, tempTR, "top")
                    {
                        GlazingOption = temp_glazingOption
                    };
                    glazingForTopAdaptor.SetAdapterAddToDaylight(hATD);
                    _metadata.Adaptors.Add(glazingForTopAdaptor);
                }

                for (int i = 1; i < bottomLine.Count; i++)
                {
                    var tempBL = bottomLine[i - 1];
                    var tempBR = bottomLine[i];
                    // Bottom segments are passed right-to-left, the reverse of the top segments.
                    var glazingForBottomAdaptor = new MetaGlazing(lite, tempBR, tempBL, "bottom")
                    {
                        GlazingOption = temp_glazingOption
                    };
                    
                    glazingForBottomAdaptor.SetAdapterAddToDaylight(hATD);
                    _metadata.Adaptors.Add(glazingForBottomAdaptor);
                }
                //create adaptor for left and right
                if (!verticalAdaptorsAreContinuous)
                {
                    // Skips a side that collapses to a single point. A triangle whose top-left
                    // point equals its bottom-left point gets no left adaptor.
                    if (!MathEx.AreApproximatelySame(topLeft.Y, bottomLeft.Y) || !MathEx.AreApproximatelySame(topLeft.X, bottomLeft.X))
                    {
                        var leftAdptr = new MetaGlazing(lite, bottomLeft, topLeft, "left")
                        {
                            GlazingOption = leftSSG ? temp_ssgGlazingOption : temp_glazingOption
                        };
                        leftAdptr.SetAdapterAddToDaylight(vATD);

                        // SetAdapterAddToDaylight is expected to set both adapter points; missing
                        // points stop the whole generation with an exception.
                        if (leftAdptr.AdapterP1 == null || leftAdptr.AdapterP2 == null)
                        {
                            throw new Exception("Adapter points not set");
                        }

                        // Mirrors the continuous case: a full-width SSG adaptor on an SSG vertical
                        // is applied to the vertical and sets its glazing option instead of being
                        // listed.
                        if (leftAdptr.HasAdaptor && _framingSystem?.VerticalSsgAdaptorIsFullWidth == true && leftSSG)
                        {
                            leftVertical.ApplyAdapter(leftAdptr.AdapterP1, leftAdptr.AdapterP2);
                            leftVertical.GlazingOption = temp_ssgGlazingOption;
                        }
                        else
                        {
                            _metadata.Adaptors.Add(leftAdptr);
                        }
                    }
                    if (!MathEx.AreApproximatelySame(topRight.Y, bottomRight.Y) || !MathEx.AreApproximatelySame(topRight.X, bottomRight.X))
                    {
                        var rightAdptr = new MetaGlazing(lite, bottomRight, topRight, "right")
                        {
                            GlazingOption = rightSSG ? temp_ssgGlazingOption : temp_glazingOption
                        };
                        rightAdptr.SetAdapterAddToDaylight(vATD);

                        if (rightAdptr.AdapterP1 == null || rightAdptr.AdapterP2 == null)
                        {
                            throw new Exception("Adapter points not set");
                        }

                        if (rightAdptr.HasAdaptor && _framingSystem?.VerticalSsgAdaptorIsFullWidth == true && rightSSG)
                        {
                            rightVertical.ApplyAdapter(rightAdptr.AdapterP1, rightAdptr.AdapterP2);
                            rightVertical.GlazingOption = temp_ssgGlazingOption;
                        }
                        else
                        {
                            _metadata.Adaptors.Add(rightAdptr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Labels lites as "g", the lowest panel number, "#" and a 1-based counter. Lites are
        /// ordered by Y, then X, within that panel. A lite spanning panels 2–4 is counted with
        /// panel 2, and two lites in panel 3 at Y = 2 and 44 become g3#1 and g3#2.
        /// </summary>
        private void SetLitesLocationLabels()
        {
            var grouppedByPanelNumberMin = _metadata.Lites.GroupBy(l => l.PanelNumbers.Min());
            foreach (var panelGroup in grouppedByPanelNumberMin)
            {
                var count = 1;
                foreach (var lite in panelGroup.OrderBy(lp => lp.Y).ThenBy(lp => lp.X))
                {
                    lite.LocationLabel = "g" + lite.PanelNumbers.Min().ToString() + "#" + (count++).ToString();
                }
            }
        }

        /// <summary>
        /// Computes the glass bite on the lite's left and right from the assemblies of the
        /// verticals beside it. Framing verticals take the SSG formula or their daylight value on
        /// the lite's side. Door frames take the adjacent entrance's bite, and anything else takes
        /// the system default.
        /// </summary>
        private void SetHorizontalGlassBite(MetaPanel metaPanel, MetaHorizontal horizontal, MetaVertical leftVertical,
            MetaVertical rightVertical, ref double leftHorizontalGlassBite, ref double rightHorizontalGlassBite)
        {
            if (leftVertical.Assembly is FramingSystemComponent leftCadFramingAssembly)
            {
                if (leftCadFramingAssembly.IsSsg)
                {
                    // SSG bite is half the profile minus half the silicone width; Profile 2.5 and
                    // SiliconeWidth 0.5 give 1.0.
                    leftHorizontalGlassBite = (leftCadFramingAssembly.Profile) / 2 - (leftCadFramingAssembly.SiliconeWidth / 2);
                }
                else if (leftCadFramingAssembly.DaylightRight.HasValue)
                {
                    // The left vertical contributes its right-hand daylight value, the face toward
                    // the lite.
                    leftHorizontalGlassBite = leftCadFramingAssembly.DaylightRight.Value;
                }
                else
                {
                    leftHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;
                }
            }
            else if (leftVertical.Assembly is DoorFrameComponent)
            {
                // A door frame on the lite's left takes its bite from the entrance in the panel
                // right of that vertical; a missing panel stops generation.
                var rightPanel = leftVertical.GetRightPanel(_metadata);

                if (rightPanel == null)
                {
                    throw new ArgumentNullException("Right panel cannot be null in SetHorizontalGlassBite");
                }

                if (rightPanel.Entrance == null)
                {
                    leftHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;
                }
                else
                {
                    leftHorizontalGlassBite = rightPanel.Entrance.DoorFrame.GlassBiteLeft;
                    // A zero door bite is kept as zero with warning E027 when there is no framing
                    // system. Otherwise it falls back to the default and warning E026 is added, at
                    // most once per elevation.
                    if (leftHorizontalGlassBite == 0 && _framingSystem == null)
                    {
                        _metadata.AddElevationError(_elevation.Id, "E027", ErrorSeverity.Warning, "Left");
                    }
                    else if (leftHorizontalGlassBite == 0)
                    {
                        leftHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;

                        if (!_metadata.ElevationAlreadyContainsThisError(_elevation.Id, "E026", null))
                        {
                            _metadata.AddElevationError(_elevation.Id, "E026", ErrorSeverity.Warning, metaPanel.Number, _framingSystem?.DefaultHorizontalGlassBite ?? 0);
                        }
                    }
                }
            }
            else
            {
                leftHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;
            }

            // Mirror of the left side: the right vertical contributes its left-hand daylight
            // value, and a door frame uses the entrance in the panel to its left.
            if (rightVertical.Assembly is FramingSystemComponent rightCadFramingAssembly)
            {
                if (rightCadFramingAssembly.IsSsg)
                {
                    rightHorizontalGlassBite = (rightCadFramingAssembly.Profile) / 2 - (rightCadFramingAssembly.SiliconeWidth / 2);
                }
                else if (rightCadFramingAssembly.DaylightLeft.HasValue)
                {
                    rightHorizontalGlassBite = rightCadFramingAssembly.DaylightLeft.Value;
                }
                else
                {
                    rightHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;
                }
            }
            else if (rightVertical.Assembly is DoorFrameComponent)
            {
                var leftPanel = rightVertical.GetLeftPanel(_metadata);

                if (leftPanel == null)
                {
                    throw new ArgumentNullException("Left panel cannot be null in SetHorizontalGlassBite");
                }

                if (leftPanel.Entrance == null)
                {
                    rightHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;
                }
                else
                {
                    rightHorizontalGlassBite = leftPanel.Entrance.DoorFrame.GlassBiteRight;
                    if (rightHorizontalGlassBite == 0 && _framingSystem == null)
                    {
                        _metadata.AddElevationError(_elevation.Id, "E027", ErrorSeverity.Warning, "Right");
                    }
                    else if (rightHorizontalGlassBite == 0)
                    {
                        rightHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;

                        if (!_metadata.ElevationAlreadyContainsThisError(_elevation.Id, "E026", null))
                        {
                            _metadata.AddElevationError(_elevation.Id, "E026", ErrorSeverity.Warning, metaPanel.Number, _framingSystem?.DefaultHorizontalGlassBite ?? 0);
                        }
                    }
                }
            }
            else
            {
                rightHorizontalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;
            }
        }

        /// <summary>
        /// Computes the bite at the bottom of a lite from the horizontal below it and at the top
        /// from the horizontal above it. SSG rails give zero, framing rails give their daylight
        /// value toward the lite, and door or transom headers give the entrance's bite. Anything
        /// else gives the default vertical bite.
        /// </summary>
        private void SetVerticalGlassBite(MetaPanel metaPanel, MetaHorizontal horizontal, MetaHorizontal nextHorizontal,
            out double bottomVerticalGlassBite, out double topVerticalGlassBite)
        {
            var horCadFramingAssemblyBottom = horizontal.Assembly as FramingSystemComponent;
            if (horCadFramingAssemblyBottom != null && horCadFramingAssemblyBottom.IsSsg)
            {
                bottomVerticalGlassBite = 0;
            }
            else if (horCadFramingAssemblyBottom != null && horCadFramingAssemblyBottom.DaylightTop.HasValue && !horizontal.IsDoorHeader)
            {
                bottomVerticalGlassBite = horCadFramingAssemblyBottom.DaylightTop.Value;
            }
            else if (horizontal.IsDoorHeader)
            {
                bottomVerticalGlassBite = metaPanel.Entrance.DoorFrame.GlassBiteBottom;
                if (bottomVerticalGlassBite == 0 && _framingSystem == null)
                {
                    _metadata.AddElevationError(_elevation.Id, "E027", ErrorSeverity.Warning, "Bottom");
                }
                else if (bottomVerticalGlassBite == 0)
                {
                    bottomVerticalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;

                    if (!_metadata.ElevationAlreadyContainsThisError(_elevation.Id, "E026", null))
                    {
                        _metadata.AddElevationError(_elevation.Id, "E026", ErrorSeverity.Warning, metaPanel.Number, _framingSystem?.DefaultHorizontalGlassBite ?? 0);
                    }
                }
            }
            else
            {
                bottomVerticalGlassBite = _framingSystem?.DefaultVerticalGlassBite ?? 0;
            }

            var topCadFramingAssemblyBottom = nextHorizontal.Assembly as FramingSystemComponent;
            if (topCadFramingAssemblyBottom != null && topCadFramingAssemblyBottom.IsSsg)
            {
                topVerticalGlassBite = 0;
            }
            else if (topCadFramingAssemblyBottom != null && topCadFramingAssemblyBottom.DaylightBottom.HasValue && !horizontal.IsDoorHeader)
            {
                topVerticalGlassBite = topCadFramingAssemblyBottom.DaylightBottom.Value;
            }
            else if (nextHorizontal.IsTransomHeader)
            {
                topVerticalGlassBite = metaPanel.Entrance.DoorFrame.GlassBiteTop;
                if (topVerticalGlassBite == 0 && _framingSystem == null)
                {
                    _metadata.AddElevationError(_elevation.Id, "E027", ErrorSeverity.Warning, "Top");
                }
                else if (topVerticalGlassBite == 0)
                {
                    topVerticalGlassBite = _framingSystem?.DefaultHorizontalGlassBite ?? 0;

                    if (!_metadata.ElevationAlreadyContainsThisError(_elevation.Id, "E026", null))
                    {
                        _metadata.AddElevationError(_elevation.Id, "E026", ErrorSeverity.Warning, metaPanel.Number, _framingSystem?.DefaultHorizontalGlassBite ?? 0);
                    }
                }
            }
            else
            {
                topVerticalGlassBite = _framingSystem?.DefaultVerticalGlassBite ?? 0;
            }
        }

        /// <summary>
        /// Returns the framing system's assembly of the given type with Order 0. When there is
        /// none, it creates a new one from AssemblyFactory with the system profile; the cast throws
        /// if the factory returns another assembly kind.
        /// </summary>
        private FramingSystemComponent GetDefaultAssemblyByType(FramingSystem framingSystem, AssemblyType assemblyType)
        {
            var inFramingSystemAssembly = framingSystem.Assemblies.FirstOrDefault(a => a.Type == assemblyType && a.Order == 0);

            if (inFramingSystemAssembly == null)
            {
                inFramingSystemAssembly = (FramingSystemComponent)AssemblyFactory.Create(assemblyType);
                inFramingSystemAssembly.Profile = framingSystem.Profile;
            }

            return inFramingSystemAssembly;
        }

        /// <summary>
        /// Builds a lite, registers it in _metadata.Lites and returns it; a zero or negative height
        /// returns null and registers nothing.
        /// </summary>
        private MetaLite CreateMetaLite(List<int> panelNumbers, double x, double y, double width, double height, bool isEntranceLite,
            double bottomVerticalGlassBite, double topVerticalGlassBite, double leftHorizontalGlassBite, double rightHorizontalGlassBite,
            MetaHorizontal topHorizontal, MetaHorizontal bottomHorizontal, Region daylightOpeningRegion = null)
        {
            if (height <= 0)
            {
                return null;
            }
            var lite = new MetaLite
            {
                X = x,
                Y = y,
                ElevationId = _elevation.Id,
                Width = width,
                Height = height,
                LeftGlassBite = leftHorizontalGlassBite,
                RightGlassBite = rightHorizontalGlassBite,
                BottomGlassBite = bottomVerticalGlassBite,
                TopGlassBite = topVerticalGlassBite,
                IsDoorLeafLite = isEntranceLite,
                TopHorizontal = topHorizontal,
                BottomHorizontal = bottomHorizontal
            };
            if(daylightOpeningRegion != null)
            {
                lite.DaylightOpeningRegion = daylightOpeningRegion;
                // A three-vertex opening marks the lite as a triangle, which
                // DetermineNonRectangularLites later treats as non-rectangular.
                if(daylightOpeningRegion.Vertices.Length == 3)
                {
                    lite.IsTriangle = true;
                }
            }

            // Per-lite accessories and the glazing gasket come from the first matching framing
            // system entries and are skipped for entrance lites or without a framing system.
            if (!isEntranceLite && _framingSystem != null)
            {
                lite.PerLiteAccessories = _framingSystem.AccessoryLists.FirstOrDefault(al => al.Type == AccessoryType.PerLite);
                lite.GlazingGasket = _framingSystem.LinealComponents.FirstOrDefault(al => al.Type == LinealComponentType.GlazingGasket);
            }
            lite.PanelNumbers.AddRange(panelNumbers);
            _metadata.Lites.Add(lite);

            return lite;
        }

        /// <summary>
        /// Gives each lite a 1-based row index from the sorted distinct Y values and a 1-based
        /// column index from the sorted distinct rounded left and right X pairs. Lites at Y = 2, 44
        /// and 2 get rows 1, 2 and 1.
        /// </summary>
        private void SetLitesRowsAndColumnIndex()
        {
            var j = new List<double>();
            var litesHorizontals = new List<LiteRightAndLeftXCoordinatesPair>();
            foreach (var i in _metadata.Lites)
            {
                j.Add(i.Y);
                litesHorizontals.Add(new LiteRightAndLeftXCoordinatesPair(MathEx.RoundTo64th(i.X), MathEx.RoundTo64th(i.X + i.Width)));
            }

            j = j.Distinct().OrderBy(y => y).ToList();
            litesHorizontals = litesHorizontals.Distinct().OrderBy(x => x.LeftX).ThenBy(x => x.RightX).ToList();

            var rowIndices = new Dictionary<int, double>();
            var initial = 1;
            for (var i = 0; i < j.Count; i++)
            {
                rowIndices.Add(initial, j[i]);
                initial++;
            }

            var columnIndices = new Dictionary<int, LiteRightAndLeftXCoordinatesPair>();
            var initial2 = 1;
            for (var i = 0; i < litesHorizontals.Count; i++)
            {
                columnIndices.Add(initial2, litesHorizontals[i]);
                initial2++;
            }

            foreach (var metaLite in _metadata.Lites)
            {
                // FirstOrDefault over a dictionary yields a default pair with key 0 when nothing
                // matches, so an unmatched lite gets index 0. Row matching uses exact equality of
                // Y.
                metaLite.RowIndex = rowIndices.FirstOrDefault(x => x.Value.Equals(metaLite.Y)).Key;
                // Columns stored rounded to a 64th are compared with the lite's unrounded edges
                // within 0.00001.
                metaLite.ColumnIndex = columnIndices.FirstOrDefault(x => Math.Abs(x.Value.LeftX - metaLite.X) < .00001 && Math.Abs(x.Value.RightX - (metaLite.X + metaLite.Width)) < .00001).Key;
            }
        }

        /// <summary>
        /// Applies the elevation's glass commands in order, so a later command overwrites the
        /// product set by an earlier one on the same lite. It marks each command IsNotInDrawing
        /// when it matched no lite, then resolves every lite's GlassProduct from its ProductId.
        /// </summary>
        private void SetLitesGlass()
        {
            var spotGlassCommands = _elevation.Commands.OfType<GlassCommand>();
            foreach (var glassCommand in spotGlassCommands)
            {
                if(glassCommand.IsAddToElevation || glassCommand.IsAddToRow)
                {
                    // When a command has both flags, the row assignment wins and the
                    // whole-elevation branch is skipped.
                    if (glassCommand.IsAddToRow)
                    {
                        var cadLites = _metadata.Lites.Where(x => x.RowIndex == glassCommand.RowIndex);
                        if (cadLites.Count() != 0)
                        {
                            glassCommand.IsNotInDrawing = false;
                            foreach (var lite in cadLites)
                            {
                                lite.ProductId = glassCommand.GlassId;
                                lite.GlassCommandId = glassCommand.Id;
                            }
                        }
                        else
                        {
                            glassCommand.IsNotInDrawing = true;
                        }
                    }
                    else if (glassCommand.IsAddToElevation)
                    {
                        if (_metadata.Lites.Count != 0)
                        {
                            glassCommand.IsNotInDrawing = false;
                            foreach (var lite in _metadata.Lites)
                            {
                                lite.ProductId = glassCommand.GlassId;
                                lite.GlassCommandId = glassCommand.Id;
                            }
                        }
                        else
                        {
                            glassCommand.IsNotInDrawing = true;
                        }
                    }
                    continue;
                }
                MetaLite foundLite;
                // Version 1 and later commands hold a panel number in ColumnIndex and match it
                // against the lite's first panel number, plus the door leaf lite index when given.
                // Version 0 commands use the computed ColumnIndex instead.
                if (glassCommand.Version >= 1 && glassCommand.DoorLeafLiteIndex.HasValue)
                {
                    foundLite = _metadata.Lites.FirstOrDefault(x => x.RowIndex == glassCommand.RowIndex && x.PanelNumbers.First() == glassCommand.ColumnIndex && x.DoorLeafLiteIndex == glassCommand.DoorLeafLiteIndex);
                }
                else if (glassCommand.Version >= 1)
                {
                    foundLite = _metadata.Lites.FirstOrDefault(x => x.RowIndex == glassCommand.RowIndex && x.PanelNumbers.First() == glassCommand.ColumnIndex);
                }
                else
                {
                    foundLite = _metadata.Lites.FirstOrDefault(x => x.RowIndex == glassCommand.RowIndex && x.ColumnIndex == glassCommand.ColumnIndex);
                }

                if (foundLite != null)
                {
                    foundLite.ProductId = glassCommand.GlassId;
                    foundLite.GlassCommandId = glassCommand.Id;
                    glassCommand.IsNotInDrawing = false;
                }
                else {
                    glassCommand.IsNotInDrawing = true;
                }
            }

            var products = _job.GlassProducts;
            foreach (var lite in _metadata.Lites)
            {
                // Lites whose ProductId matches no job product get a null GlassProduct.
                lite.GlassProduct = products.FirstOrDefault(p => p.Id == lite.ProductId);
            }
        }

        /// <summary>
        /// Builds candidate daylight opening regions by chopping two copies of the
        /// elevation-minus-caulk region with the framing regions and intersecting every piece of
        /// one copy with every piece of the other.
        /// </summary>
        internal List<Region> CreateLiteRegions()
        {
            var dlos = new List<Region>();

            var notLiteRegions = new List<Region>();
            var notLiteRegionsTemp = new List<Region>();

            // Clones keep the metadata's region intact while the copies are chopped.
            var liteRegionMinusCaulk = new List<Region> { (Region)_metadata.ElevationMinusCaulkRegion.Clone() };
            var ORliteRegionMinusCaulk = new List<Region> { (Region)_metadata.ElevationMinusCaulkRegion.Clone() };

            //CREATE LITES Regions
            AggregateNonLiteRegions(notLiteRegions);
            ChopUpRegions(liteRegionMinusCaulk, notLiteRegions);

            // The second copy's framing list is built with the same reverse flag as the first.
            AggregateNonLiteRegions(notLiteRegionsTemp, false);
            ChopUpRegions(ORliteRegionMinusCaulk, notLiteRegionsTemp);

            foreach (var region in liteRegionMinusCaulk)
            {
                foreach (var ORregion in ORliteRegionMinusCaulk)
                {
                    foreach (var cadLite in Region.Intersection(region, ORregion))
                    {
                        // Regenerated at 0.01 so vertices and top and bottom points exist for the
                        // filter below.
                        cadLite.Regen(0.01);
                        var topAndBottomOfLite = cadLite.GetTopBottomPoints();
                        var liteTopPoints = topAndBottomOfLite.Item1;
                        var liteBottomPoints = topAndBottomOfLite.Item2;
                        // Keeps pieces with at most five top points, at least one bottom point and
                        // at least three vertices; anything else is dropped as not a lite.
                        if (liteTopPoints.Count <= 5 && liteBottomPoints.Count >= 1 && cadLite.Vertices.Count() >= 3)
                        {
                            dlos.Add(cadLite);
                        }
                    }
                }
            }
            return dlos;
        }
        /// <summary>
        /// Collects the regions that can't hold glass: door jamb back members, continuous head and
        /// sill receptor fragments, vertical back member runs and one set of horizontal back member
        /// fragments per horizontal group. The reverse flag only changes whether horizontals or
        /// verticals are added first.
        /// </summary>
        private void AggregateNonLiteRegions(List<Region> notLiteRegions, bool reverse = false)
        {
            var verticalsToUse = new List<MetaVertical>();
            // Door jambs are added first and then left out of verticalsToUse, so their runs are
            // not added twice. This happens only when jambs interrupt the continuous sill and at
            // least one entrance is valid.
            if (_framingSystem != null && _framingSystem.DoorJambsInterruptContinuousSill)
            {
                if (_metadata.Entrances.Where(e => !e.InvalidEntrance).Any())
                {
                    foreach (var vertical in _metadata.Verticals.Where(v => v.IsDoorJamb))
                    {
                        foreach (var run in vertical.BackMemberRuns)
                        {
                            var region = run.Region;
                            if (region == null)
                            {
                                throw new NullReferenceException("A backmember run is null for vertical #" + vertical.VerticalNumber);
                            }
                            notLiteRegions.Add(region);
                        }
                    }
                    verticalsToUse = _metadata.Verticals.Where(v => !v.IsDoorJamb).ToList();
                }
                else
                {
                    verticalsToUse = _metadata.Verticals;
                }
            }
            else
            {
                verticalsToUse = _metadata.Verticals;
            }

            // Continuous head and sill receptors must be built before this runs, or generation
            // stops with InvalidOperationException.
            if (_framingSystem?.HasContinuousHead == true)
            {
                if(_metadata.HeadReceptor == null)
                {
                    throw new InvalidOperationException("_metadata.SillReceptor should be set before calling this function.");
                }

                foreach (var fragment in _metadata.HeadReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments).Select(f => f.Region).ToArray())
                {
                    notLiteRegions.Add(fragment);
                }
            }

            if (_framingSystem?.HasContinuousSill == true)
            {
                if (_metadata.SillReceptor == null)
                {
                    throw new InvalidOperationException("_metadata.SillReceptor should be set before calling this function.");
                }

                foreach (var fragment in _metadata.SillReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments).Select(f => f.Region).ToArray())
                {
                    notLiteRegions.Add(fragment);
                }
            }

            var horsUsingPanelProfiles = _metadata.Panels.SelectMany(p => p.Horizontals).ToList();

            if(_framingSystem != null)
            {
                if (horsUsingPanelProfiles.Any(h => h.Assembly == null))
                {
                    throw new MetadataException("Expected all horizontals to have an assembly assigned");
                }

                // Zero-reveal transom headers and meeting rails are dropped when the continuous
                // head or sill is present, since the receptor fragments added above already cover
                // that area.
                horsUsingPanelProfiles.RemoveAll(h => _framingSystem.HasContinuousHead && h.Assembly.Type == AssemblyType.TransomHeader && h.Assembly.Reveal == 0);
                
                horsUsingPanelProfiles.RemoveAll(h => _framingSystem.HasContinuousSill && h.Assembly.Type == AssemblyType.MeetingRailComponent && h.Assembly.Reveal == 0);
            }

            // Only the first horizontal of each HorizontalGroupId contributes fragments, so a
            // group spanning several panels is subtracted once.
            var backMemberHoriRegions = horsUsingPanelProfiles.GroupBy(h => h.HorizontalGroupId)
                .Select(g => g.First()).ToList().SelectMany(h => h.BackMemberFragments);

            if (reverse)
            {
                foreach (var backMemberHorizontalRegion in backMemberHoriRegions)
                {
                    notLiteRegions.Add(backMemberHorizontalRegion.Region);
                }

                foreach (var vertical in verticalsToUse)
                {
                    foreach (var run in vertical.BackMemberRuns)
                    {
                        var region = run.Region;
                        if (region == null)
                        {
                            throw new MetadataException("Vertical BackMember region is unexpectedly null.");
                        }
                        notLiteRegions.Add(region);
                    }
                }
            }
            else
            {
                foreach (var vertical in verticalsToUse)
                {
                    foreach (var run in vertical.BackMemberRuns)
                    {
                        var region = run.Region;
                        if (region == null)
                        {
                            throw new MetadataException("Vertical BackMember region is unexpectedly null.");
                        }
                        notLiteRegions.Add(region);
                    }
                }
                foreach (var backMemberHorizontalRegion in backMemberHoriRegions)
                {
                    notLiteRegions.Add(backMemberHorizontalRegion.Region);
                }
            }

        }

        /// <summary>
        /// Subtracts every non-lite region from every lite region in place. When a subtraction
        /// splits a region, the first piece replaces it and the rest are appended. Because the
        /// outer loop re-reads Count, appended pieces are chopped by all framing regions too.
        /// </summary>
        private void ChopUpRegions(List<Region> liteRegions, List<Region> notLiteRegions)
        {
            //chop up regions with back members
            for (var i = 0; i < liteRegions.Count; i++)
            {
                for (var j = 0; j < notLiteRegions.Count; j++)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    var backMember = notLiteRegions[j];
                    try
                    {
                        // Pairs that don't overlap are skipped, which saves running Difference on
                        // them.
                        if (Region.Intersection(backMember, liteRegions[i]).Length == 0)
                        {
                            continue;
                        }
                        var regionDifference = Region.Difference(liteRegions[i], backMember);
                        // An empty difference leaves the lite region unchanged rather than
                        // removing it.
                        if (regionDifference.Length == 0)
                        {
                            continue;
                        }
                        liteRegions[i] = regionDifference[0];
                        if (regionDifference.Length > 1)
                        {
                            for (var x = 1; x < regionDifference.Length; x++)
                            {
                                var backMemberSliced = regionDifference[x];
                                liteRegions.Add(backMemberSliced);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Flags lites whose glass outline isn't a plain rectangle and, for those, stores a copy of
        /// the outline moved to the origin, with each edge classified as left, right, top or bottom
        /// for glass dimensioning.
        /// </summary>
        internal void DetermineNonRectangularLites()
        {
            foreach (var lite in _metadata.Lites)
            {
                if (lite.LiteRegion == null)
                {
                    continue;
                }
                var liteRegion = lite.LiteRegion;
                if (liteRegion.Vertices == null)
                {
                    liteRegion.Regen(0.01);
                }
                var vertices = liteRegion.Vertices;
                // More than four vertices, or a triangle, is non-rectangular without further
                // checks.
                if (vertices.Length > 4 || lite.IsTriangle)
                {
                    lite.IsNonRectangular = true;
                }
                else if (vertices.Length == 4)//for now, this only handles 4 sided waterfalls. not sure if we will approach this differently
                {
                    var topAndBottom = liteRegion.GetTopBottomPoints();
                    var topLine = topAndBottom.Item1;
                    var bottomLine = topAndBottom.Item2;

                    var topBL = topLine.First();
                    var topBR = topLine.Last();
                    var bottomBR = bottomLine.First();
                    var bottomTR = bottomLine.Last();

                    // Compares the two diagonals. Equal diagonals, such as the 50 and 50 of a 30
                    // by 40 rectangle, keep the lite rectangular. Unequal ones mark a skewed
                    // four-sided shape.
                    var withLeft = new LinearPath(new Point3D[] { topBL, bottomTR }).Length();
                    var withRight = new LinearPath(new Point3D[] { topBR, bottomBR }).Length();

                    if (!MathEx.AreApproximatelySame(withLeft, withRight))
                    {
                        lite.IsNonRectangular = true;
                    }
                }

                if (lite.IsNonRectangular)
                {
                    //translate lite region to 0
                    var originalOiteRegionCloned = (Region)liteRegion.Clone();
                    // Moves the clone so its first bottom point sits at the origin; the lite's own
                    // LiteRegion is not moved.
                    var sideMostRige = originalOiteRegionCloned.GetTopBottomPoints().Item2.FirstOrDefault();
                    if (sideMostRige != null)
                    {
                        originalOiteRegionCloned.Translate(-sideMostRige.X, -sideMostRige.Y, 0);
                    }
                    originalOiteRegionCloned.Regen(0.01);
                    var originalRegionPoints = originalOiteRegionCloned.Vertices;
                    for (int i = 0; i < originalRegionPoints.Length; i++)
                    {
                        var thisPoint = originalRegionPoints[i];
                        // Edges wrap around, so the last vertex pairs with the first and the first
                        // has the last as its previous point.
                        var nextPoint = i == originalRegionPoints.Length - 1 ? originalRegionPoints[0] : originalRegionPoints[i + 1];
                        var prevPoint = i == 0 ? originalRegionPoints[originalRegionPoints.Length - 1] : originalRegionPoints[i - 1];
                        var deltaVector = new Vector3D(thisPoint, nextPoint);
                        // Angle is in radians; the degree value is only used for the range checks
                        // below.
                        var angle = deltaVector.Angle * 180 / Math.PI;
                        // A straight-down edge (-π/2) is classed Left and a straight-up edge (π/2)
                        // Right. Remaining edges pointing leftward, beyond ±90°, are Top, and
                        // those pointing rightward, within ±90°, are Bottom.
                        if (MathEx.AreApproximatelySame(deltaVector.Angle, Math.PI / 2 * -1))
                        {
                            lite.NonRectangularGlassDimensions.Add(new GlassSideDimension(Side.Left, deltaVector, thisPoint, nextPoint, prevPoint));
                        }
                        else if (MathEx.AreApproximatelySame(deltaVector.Angle, Math.PI / 2))
                        {
                            lite.NonRectangularGlassDimensions.Add(new GlassSideDimension(Side.Right, deltaVector, thisPoint, nextPoint, prevPoint));
                        }
                        else if ((angle > 90 && angle <= 180) || (angle < -90 && angle >= -180))
                        {
                            lite.NonRectangularGlassDimensions.Add(new GlassSideDimension(Side.Top, deltaVector, thisPoint, nextPoint, prevPoint));
                        }
                        else if ((angle < 90 && angle >= 0) || (angle > -90 && angle <= 0) || MathEx.AreApproximatelySame(deltaVector.Angle, 0))
                        {
                            lite.NonRectangularGlassDimensions.Add(new GlassSideDimension(Side.Bottom, deltaVector, thisPoint, nextPoint, prevPoint));
                        }
                    }
                    lite.LiteRegionOriginZero = originalOiteRegionCloned;
                }
            }
        }

        /// <summary>
        /// Describes the vertical span of one lite's side edge next to a vertical, plus the Y where
        /// a lite stacked directly above it would start.
        /// </summary>
        public class AdaptorRun
        {
            public AdaptorRun(MetaLite metaLite, double glassThickness, Side side)
            {
                MetaLite = metaLite;

                if (metaLite.TopPoints.Count == 0 || metaLite.BottomPoints.Count == 0)
                {
                    throw new InvalidOperationException("When creating an adaptor run the lite must contain at least 1 top and bottom point.");
                }

                // Left uses the last bottom and top points and Right the first, matching the side
                // that faces the vertical in the grouping code.
                if (side == Side.Left)
                {
                    StartY = metaLite.BottomPoints.Last().Y;
                    EndY = metaLite.TopPoints.Last().Y;
                }
                else if (side == Side.Right)
                {
                    StartY = metaLite.BottomPoints.First().Y;
                    EndY = metaLite.TopPoints.First().Y;
                }
                else
                {
                    throw new InvalidOperationException("Adaptor runs are only configured for left or right side.");
                }

                Side = side;
                // For Y = 2, Height = 40 and a top horizontal profile of 2, this is 44; without a
                // top horizontal it is 42.
                EndYPlusTopHorizontalProfile = metaLite.Y + metaLite.Height + (metaLite.TopHorizontal?.Profile ?? 0);
                GlassThickness = glassThickness;
            }
            public double StartY { get; set; }
            public double EndY { get; set; }
            public double EndYPlusTopHorizontalProfile { get; set; }
            public double GlassThickness { get; set; }
            public Side Side { get; set; }
            public MetaLite MetaLite { get; set; }
        }

        /// <summary>
        /// Splits continuous vertical adaptors at each vertical splice command's position, leaving
        /// a gap of half the vertical's back member gap on each side. Does nothing unless a framing
        /// system with continuous vertical adaptors is set.
        /// </summary>
        internal void SpliceContinuousAdaptors()
        {
            if(_framingSystem == null)
            {
                return;
            }

            if (!_framingSystem.IsVerticalAdaptorContinuous)
            {
                return;
            }

            var vATD = _framingSystem?.VerticalAdatporATD ?? 0;

            foreach (var spliceCommand in _elevation.Commands.OfType<SpliceCommand>().Where(c => c.Type == SpliceType.Vertical))
            {
                // A selection containing -1 applies the splice to every vertical.
                var verticalsToModify = _metadata.Verticals.Where(v => spliceCommand.Selection.Contains(-1) || spliceCommand.Selection.Contains(v.VerticalNumber)).ToList();
                var spliceY = spliceCommand.SplicePosition;
                foreach (var vertical in verticalsToModify)
                {
                    var spliceAdaptorsToModify = _metadata.Adaptors.Where(
                    a =>
                    {
                        // Picks adaptors that run vertically, start on either face of this
                        // vertical (X or X + Profile) and strictly cross the splice Y.
                        if(a.HasAdaptor && MathEx.AreApproximatelySame(Math.Abs(a.Direction.Angle), Math.PI / 2) )
                        {
                            if (MathEx.AreApproximatelySame(a.DloP1.X, vertical.X) || MathEx.AreApproximatelySame(a.DloP1.X, vertical.X + vertical.Profile) )
                            {
                                return a.DloP1.Y < spliceY && a.DloP2.Y > spliceY;
                            }
                        }
                        return false;
                    }
                    ).ToList();
                    var newGlazings = new List<MetaGlazing>();
                    foreach (var spliceAdaptorToModify in spliceAdaptorsToModify)
                    {
                        if (spliceAdaptorToModify != null)
                        {
                            // With BackMemberGap 0.5 and splice at 100, the lower piece ends at
                            // 99.75 and the upper starts at 100.25. A vertical without an assembly
                            // gives no gap.
                            var adaptorGap = (vertical.Assembly?.SpliceConfigurationModel.BackMemberGap ?? 0) / 2;
                            var start = spliceAdaptorToModify.DloP1;
                            var end = spliceAdaptorToModify.DloP2;
                            var labDir = spliceAdaptorToModify.LabelDirection;
                            // Both pieces keep the original lite, label direction and glazing
                            // option, and get their adapter points recomputed with the vertical
                            // ATD.
                            var glazingBelow = new MetaGlazing(spliceAdaptorToModify.Lite, (Point3D)start.Clone(), new Point3D(start.X, spliceY - adaptorGap), labDir);
                            glazingBelow.GlazingOption = spliceAdaptorToModify.GlazingOption;
                            glazingBelow.SetAdapterAddToDaylight(vATD);
                            var glazingAbove = new MetaGlazing(spliceAdaptorToModify.Lite, new Point3D(start.X, spliceY + adaptorGap), (Point3D)end.Clone(), labDir);
                            glazingAbove.GlazingOption = spliceAdaptorToModify.GlazingOption;
                            glazingAbove.SetAdapterAddToDaylight(vATD);

                            newGlazings.Add(glazingBelow);
                            newGlazings.Add(glazingAbove);
                        }
                    }
                    if (newGlazings.Any())
                    {
                        // The matches were materialised with ToList before removal, so removing
                        // them from Adaptors doesn't disturb the loop.
                        foreach(var spliceAdaptorToRemove in spliceAdaptorsToModify)
                        {
                            _metadata.Adaptors.Remove(spliceAdaptorToRemove);
                        }
                        _metadata.Adaptors.AddRange(newGlazings);
                    }
                }
            }
        }
    }
}
