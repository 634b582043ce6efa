/*
 * Converts an entrance elevation geometry into a flat list of Eyeshot entities. Parts are sorted
 * by DrawOrder, so glass lites come first, then dimension lines, then members, with swing
 * indicators last. Each glass part gets a hatch fill ahead of its outline unless the resolved fill
 * pattern is "OUTLINE". Every part gets an outline on a layer chosen by its kind, dashed for plan
 * arcs and recolored when highlighted. The entities from the dimension builder follow, then those
 * from the description-label builder.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Core.Drawing;
using FendeVio.Models;
using Color = System.Drawing.Color;
using Point3D = devDept.Geometry.Point3D;

namespace FendeVio.Modules.Main.UI.Entrances.Uber.Viewer
{
    /// <summary>
    /// Renders an <see cref="EntranceElevationGeometry"/> as Eyeshot entities — a hatch fill for each glass
    /// part, a layered outline per part, plus dimensions and a description label.
    /// </summary>
    public class EntranceGeometryRenderer
    {
        /// <summary>
        /// Both builders are kept for the life of the renderer and are called once per Render.
        /// </summary>
        private readonly EntranceDimensionBuilder _dimensions = new EntranceDimensionBuilder();
        private readonly EntranceDescriptionLabelBuilder _description = new EntranceDescriptionLabelBuilder();

        /// <summary>
        /// Returns a new list on each call; empty geometry returns an empty list without calling
        /// either builder, so no dimensions or label appear.
        /// </summary>
        public IList<Entity> Render(
            EntranceElevationGeometry geometry,
            IReadOnlyCollection<EntrancePartKind>? highlightedParts = null,
            bool isMetric = false,
            RoamingDrawingSettings? settings = null,
            Entrance? entrance = null,
            DoorFrame? doorFrame = null,
            DoorLeaf? doorLeaf = null,
            HandingConvention handingConvention = HandingConvention.DoorHanding,
            string? mark = null)
        {
            List<Entity> entities = new List<Entity>();
            if (geometry.IsEmpty)
            {
                return entities;
            }

            // A set passed in is used as is; any other collection is copied into a HashSet, and
            // null becomes an empty set, so no part is highlighted.
            IReadOnlySet<EntrancePartKind> highlight = highlightedParts as IReadOnlySet<EntrancePartKind>
                ?? new HashSet<EntrancePartKind>(highlightedParts ?? System.Array.Empty<EntrancePartKind>());
            Color highlightColor = HighlightColor(settings);
            // The fill pattern is resolved once per render from the not-assigned fill setting; the
            // name "OUTLINE" means glass gets no hatch.
            string fillPattern = FillPatternName.For(FillPatterns.NotAssigned, settings);

            // OrderBy is a stable sort, so parts of equal rank keep their geometry order; e.g.
            // [SwingIndicator, FrameHeader, LeafLite] becomes LeafLite (0), FrameHeader (2),
            // SwingIndicator (3).
            foreach (EntrancePart part in geometry.Parts.OrderBy(DrawOrder))
            {
                if (IsGlass(part.Kind) && fillPattern != "OUTLINE")
                {
                    // The fill is added before its own outline, so in the list it comes ahead of
                    // that outline.
                    entities.Add(CreateGlassFill(part, fillPattern));
                }
                // Glass parts get an outline as well as their fill; a null color keeps the layer
                // color.
                entities.Add(CreateOutline(part, highlight.Contains(part.Kind) ? highlightColor : null));
            }

            foreach (Entity dimension in _dimensions.Build(geometry, settings, isMetric))
            {
                entities.Add(dimension);
            }

            foreach (Entity label in _description.Build(
                geometry, settings, isMetric, entrance, doorFrame, doorLeaf, handingConvention, mark))
            {
                entities.Add(label);
            }

            return entities;
        }

        private static int DrawOrder(EntrancePart part)
        {
            switch (part.Kind)
            {
                case EntrancePartKind.LeafLite:
                case EntrancePartKind.TransomLite:
                    return 0; // behind the members
                case EntrancePartKind.DimensionLine:
                    return 1;
                case EntrancePartKind.SwingIndicator:
                    return 3; // arcs last
                default:
                    return 2;
            }
        }

        private static bool IsGlass(EntrancePartKind kind)
        {
            return kind == EntrancePartKind.LeafLite || kind == EntrancePartKind.TransomLite;
        }

        /// <summary>Swing/travel-clearance arcs are dashed — they are reference, not construction.</summary>
        private static bool IsDashed(EntrancePartKind kind)
        {
            return kind == EntrancePartKind.PlanSwingArc || kind == EntrancePartKind.TravelClearanceArc;
        }

        /// <summary>
        /// Maps each part kind to its drawing layer; anything unlisted goes on the door layer.
        /// </summary>
        private static string LayerFor(EntrancePartKind kind)
        {
            switch (kind)
            {
                case EntrancePartKind.FrameHeader:
                case EntrancePartKind.FrameRemovableMullion:
                case EntrancePartKind.FrameLeftJamb:
                case EntrancePartKind.FrameRightJamb:
                case EntrancePartKind.LeafHingeStile:
                case EntrancePartKind.LeafLockStile:
                    return "WBP_Frame";
                case EntrancePartKind.Threshold:
                case EntrancePartKind.TransomStop:
                    return "WBP_Stop";
                case EntrancePartKind.LeafLite:
                case EntrancePartKind.TransomLite:
                    return "WBP_Glass";
                case EntrancePartKind.SwingIndicator:
                    return "WBP_DoorSwing";
                case EntrancePartKind.WrapLeft:
                case EntrancePartKind.WrapRight:
                case EntrancePartKind.WrapLeftInner:
                case EntrancePartKind.WrapRightInner:
                case EntrancePartKind.PlanSwingArc:
                case EntrancePartKind.TravelClearanceArc:
                    return "WBP_PlanView";
                case EntrancePartKind.DimensionLine:
                    return "WBP_Dimensions";
                default:
                    return "WBP_Door";
            }
        }

        private static Color HighlightColor(RoamingDrawingSettings? settings)
        {
            // Falls back to gold when no settings are given; alpha is then forced to 255 so a
            // translucent stored color still highlights at full opacity.
            Color color = settings?.HighlightColor ?? Color.Gold;
            return Color.FromArgb(255, color);
        }

        private static Entity CreateOutline(EntrancePart part, Color? highlight)
        {
            // Outline points are placed on the z = 0 plane to match the 2D elevation.
            Entity entity = new LinearPath(part.GetPath().Select(p => new Point3D(p.X, p.Y, 0)).ToArray())
            {
                LayerName = LayerFor(part.Kind)
            };
            if (IsDashed(part.Kind))
            {
                entity.LineTypeName = "LongDash";
                // byEntity makes the dashed line type override the layer's line type.
                entity.LineTypeMethod = colorMethodType.byEntity;
            }
            if (highlight.HasValue)
            {
                // byEntity makes the highlight override the layer color; non-highlighted parts
                // keep the layer color.
                entity.ColorMethod = colorMethodType.byEntity;
                entity.Color = highlight.Value;
            }
            return entity;
        }

        private static Entity CreateGlassFill(EntrancePart part, string patternName)
        {
            // The fill boundary is the part's X/Y/Width/Height rectangle, not its outline path,
            // and it sits on the glass layer like the glass outlines.
            LinearPath boundary = new LinearPath(part.X, part.Y, part.Width, part.Height);
            return new Hatch(patternName, boundary, Plane.XY)
            {
                LayerName = "WBP_Glass"
            };
        }
    }
}
