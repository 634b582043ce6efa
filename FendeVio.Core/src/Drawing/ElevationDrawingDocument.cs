using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Models;

namespace FendeVio.Core.Drawing
{
    /// <summary>
    /// What every elevation drawing document holds before DrawingService's entities go in: the line
    /// types and hatch patterns they name, the WBP_ layers coloured and shown as the roaming drawing
    /// settings say, and the glass reflection block placed on assigned glass.
    /// </summary>
    public static class ElevationDrawingDocument
    {
        public const string ReflectionBlockName = "ReflectionBlock";

        /// <summary>Two short parallel diagonal strokes, centred on the insertion point.</summary>
        public static void AddGlassReflectionBlock(BlockKeyedCollection blocks)
        {
            var block = new Block(ReflectionBlockName);
            block.Entities.Add(new Line(new Point3D(-3, -2), new Point3D(1, 2)) { LayerName = "WBP_GlassReflection" });
            block.Entities.Add(new Line(new Point3D(-1, -2), new Point3D(3, 2)) { LayerName = "WBP_GlassReflection" });
            if (blocks.Contains(ReflectionBlockName)) blocks.Remove(ReflectionBlockName);
            blocks.Add(block);
        }

        /// <summary>
        /// The dash patterns the layers name (lengths divided by scaleDown, so a drawing shown at a
        /// smaller scale keeps its dashes visible) and the fill patterns glass and windows use.
        /// </summary>
        public static void SetLineTypes(LineTypeKeyedCollection lineTypes, HatchPatternKeyedCollection hatchPatterns, float scaleDown = 1)
        {
            var s = scaleDown <= 0 ? 1f : scaleDown;
            float[] P(params float[] dashes) => dashes.Select(d => d / s).ToArray();

            foreach (var lineType in LineTypeCatalog.All.Where(d => d.Pattern.Length > 0))
                lineTypes.AddOrReplace(new LinePattern(lineType.Name, P(lineType.Pattern), lineType.Description));

            var solid = new HatchPatternLine(0, Point2D.Origin, 0, 0, System.Array.Empty<double>());
            hatchPatterns.AddOrReplace(new HatchPattern(FendeVioConstants.SOLID_PATTERN, new[] { solid }, "Solid fill"));
            hatchPatterns.AddOrReplace(new HatchPattern(FendeVioConstants.SOLID_HACK_PATTERN, new[] { solid }, "Solid fill, kept for other views"));
            hatchPatterns.AddOrReplace(new HatchPattern(FendeVioConstants.DOT_PATTERN,
                new[] { new HatchPatternLine(0, Point2D.Origin, 0, 1 / s, new double[] { 0, -1 / s }) }, "Dots"));
            hatchPatterns.AddOrReplace(new HatchPattern(FendeVioConstants.DIAGONAL_PATTERN,
                new[] { new HatchPatternLine(System.Math.PI / 4, Point2D.Origin, 0, 2 / s, System.Array.Empty<double>()) }, "Diagonal lines"));
        }

        /// <summary>
        /// Adds (or refreshes) the WBP_ layers with the settings' colours, visibility and line types.
        /// An invisible layer is left out of exports unless exportInvisibleLayers. Nothing is added
        /// while the view is being disposed.
        /// </summary>
        public static void AddLayers(LayerKeyedCollection layers, RoamingDrawingSettings settings, bool isDisposing = false, bool exportInvisibleLayers = false)
        {
            if (isDisposing || settings == null)
                return;

            var s = settings;
            var glass = s.GlassPlaceholderColor ?? s.InfillColor;
            var assignedGlass = s.GlassAssignedColor ?? s.InfillColor;

            void Add(string name, Color color, bool visible, CadLineType? lineType)
            {
                layers.AddOrReplace(new Layer(name, color, LineTypeName(lineType))
                {
                    Visible = visible,
                    Exportable = visible || exportInvisibleLayers,
                });
            }

            Add(FendeVioConstants.LAYER_FRAME, s.FrameColor, s.FrameVisible, s.FrameLineType);
            Add(FendeVioConstants.LAYER_STOP, s.StopsColor, s.StopsVisible, s.StopHiddenLineType);
            Add(FendeVioConstants.LAYER_ADAPTOR, s.AdaptorColor, s.AdaptorVisible, s.AdaptorLineType);
            Add(FendeVioConstants.LAYER_BACK_MEMBER, s.BackMemberColor, s.BackMemberVisible, s.BackMemberLineType);
            Add(FendeVioConstants.LAYER_PRESSURE_PLATE, s.PressurePlatesColor, s.PressurePlatesVisible, s.PressurePlatesLineType);
            Add(FendeVioConstants.LAYER_FACE_COVERS, s.FaceCoversColor, s.FaceCoversVisible, s.FaceCoversLineType);
            Add(FendeVioConstants.LAYER_RECEPTORS, s.ReceptorColor, s.ReceptorVisible, s.ReceptorLineType);
            Add(FendeVioConstants.LAYER_OPERABLE_WINDOW_FRAME, s.OperableWindowFrameColor, s.OperableWindowFrameVisible, s.OperableWindowFrameLineType);
            Add(FendeVioConstants.LAYER_OPERABLE_WINDOW_SWING, s.OperableWindowSwingColor, s.OperableWindowSwingVisible, s.OperableWindowSwingLineType);
            Add(FendeVioConstants.LAYER_OPERABLE_WINDOW_GLASS, s.OperableWindowGlassColor, s.OperableWindowGlassVisible, s.OperableWindowGlassLineType);
            Add(FendeVioConstants.LAYER_CONSEALED_FRAME, s.ConcealedFrameColor, s.ConcealedFrameVisible, s.ConcealedFrameLineType);
            Add(FendeVioConstants.LAYER_GLASS_REFLECTIONS, glass, s.GlassVisible, s.GlassReflectionLineType);
            Add(FendeVioConstants.LAYER_GLASS, glass, s.GlassVisible, s.InfillLineType);
            Add(FendeVioConstants.LAYER_ASSIGNED_GLASS, assignedGlass, s.GlassVisible, s.InfillLineType);
            Add(FendeVioConstants.LAYER_DIMENSIONS, s.DimensionsLabelColor, s.DimensionsLabelVisible, s.DimensionsLabelLineType);
            Add(FendeVioConstants.LAYER_GLASS_LABEL_DIMENSIONS, s.GlassSizesColor, s.GlassSizesVisible, s.GlassSizesLineType);
            Add(FendeVioConstants.LAYER_GLASS_LABEL_LOCATIONS, s.GlassLocationLabelsColor, s.GlassLocationLabelsVisible, s.GlassLocationLabelsLineType);
            Add(FendeVioConstants.LAYER_GLASS_LABEL_TYPES, s.GlassTypeLabelColor, s.GlassTypeLabelVisible, s.GlassTypeLabelLineType);
            Add(FendeVioConstants.LAYER_PANEL_NUMBERS, s.PanelNumberColor, s.PanelNumberVisible, s.PanelNumberLineType);
            Add(FendeVioConstants.LAYER_DOORS, s.DoorColor, s.DoorVisible, CadLineType.Continuous);
            Add(FendeVioConstants.LAYER_DOOR_SWING, s.DoorColor, s.DoorVisible, s.DoorSwingLineType);
            Add("WBP_PlanView", s.DoorPlanViewColor, s.DoorPlanViewVisible, s.DoorPlanViewLineType);
            Add(FendeVioConstants.LAYER_ELEVATION_DESCRIPTION, s.ElevationDescriptionColor, s.ElevationDescriptionVisible, s.ElevationDescriptionLineType);
            Add(FendeVioConstants.LAYER_CAULK, s.CaulkColor, s.CaulkVisible, s.CaulkLineType);
            Add(FendeVioConstants.LAYER_NOTE, s.DimensionsLabelColor, true, CadLineType.Continuous);
        }

        /// <summary>The line type SetLineTypes registers for a setting; unset is continuous.</summary>
        public static string LineTypeName(CadLineType? lineType) => lineType switch
        {
            null or CadLineType.Continuous => "Continuous",
            CadLineType.Dash => FendeVioConstants.LINE_TYPE_DASH,
            CadLineType.ShortDash => FendeVioConstants.LINE_TYPE_SHORT_DASH,
            CadLineType.LongDash => FendeVioConstants.LONG_DASH,
            CadLineType.SsgDash => FendeVioConstants.SSG_DASH,
            _ => lineType.Value.ToString(),
        };
    }
}
