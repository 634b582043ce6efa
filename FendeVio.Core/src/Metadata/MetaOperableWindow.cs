/*
 * Holds the geometry prepared for one operable window in a lite and turns it into drawing
 * entities. Draw reads SwingPaths, ArrowMetadata, FrameOutline and DaylightOpenings, which must
 * already be filled. It gives each path a layer and this object as entity data, places one rotated
 * arrow block per arrow record, and hatches each daylight opening with the pattern that
 * PatternName picks from the settings. Two optional labels follow when the settings ask for them:
 * a short name near the top-left of the lite's daylight opening, and a 1-based index in each
 * opening when there is more than one.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Commands;
using Point2d = devDept.Geometry.Point2D;
using Point = devDept.Geometry.Point2D;
using FendeVio.Core.Metadata.Generators;

namespace FendeVio.Core.Metadata
{
    public class MetaOperableWindow
    {
        public MetaOperableWindow(OperableWindowCommand command, MetaLite metaLite, OperableWindowTemplate opWinTemp)
        {
            Command = command;
            WindowTemplate = opWinTemp;
            MetaLite = metaLite;
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the lite passed to the constructor
        /// always replaces this instance.
        /// </summary>
        public MetaLite MetaLite { get; set; } = new MetaLite();
        public OperableWindowTemplate WindowTemplate { get; set; }


        public List<LinearPath> FrameOutline { get; set; } = new List<LinearPath>();
        public List<Region> DaylightOpenings { get; set; } = new List<Region>();


        public List<LinearPath> SwingPaths { get; set; } = new List<LinearPath>();
        public List<DirectionArrowMetadata> ArrowMetadata { get; set; } = new List<DirectionArrowMetadata>();

        public double Width { get; set; }
        public double Height { get; set; }
        public OperableWindowCommand Command { get; set; }

        /// <summary>
        /// Appends to the caller's list in a fixed order: swing paths, arrow blocks, frame outline,
        /// glass hatches, then labels. The stored path objects are changed in place and added
        /// directly rather than copied.
        /// </summary>
        public virtual void Draw(List<Entity> entities, RoamingDrawingSettings settings)
        {
            foreach (var path in SwingPaths)
            {
                path.LayerName = "WBP_OperableWindowSwing";
                path.ColorMethod = colorMethodType.byEntity;
                path.EntityData = this;

                entities.Add(path);
            }

            foreach (var arrowPoint in ArrowMetadata)
            {
                var direction = arrowPoint.Direction;
                // The block is inserted unrotated at the arrow location; any direction other than
                // Bottom, East or West keeps that orientation.
                var block = new BlockReference(arrowPoint.Location, "WBP_DirectionArrowBlock", 0);

                if (direction == Side.Bottom)
                {
                    // Bottom is a half turn, East a quarter turn counter-clockwise, West a quarter
                    // turn clockwise.
                    block.Rotate(Math.PI, Vector3D.AxisZ, arrowPoint.Location);
                }
                else if (direction == Side.East)
                {
                    block.Rotate(Math.PI / 2, Vector3D.AxisZ, arrowPoint.Location);
                }
                else if (direction == Side.West)
                {
                    block.Rotate(-Math.PI / 2, Vector3D.AxisZ, arrowPoint.Location);
                }

                entities.Add(block);
            }


            foreach (var path in FrameOutline)
            {
                path.LayerName = "WBP_OperableWindow";
                path.ColorMethod = colorMethodType.byEntity;
                path.EntityData = this;

                entities.Add(path);
            }

            foreach (var region in DaylightOpenings)
            {

                var path = new LinearPath(region.GetOutline());

                // The pattern depends only on the settings, so every opening in this window gets
                // the same fill.
                var pattern = PatternName(settings.OperableWindowPattern, settings);

                // With the Outline fill, no entity is added for the opening; the path above serves
                // only as a hatch boundary.
                if (pattern != "OUTLINE")
                {
                    var hatch = new Hatch(pattern, path, null);
                    hatch.LayerName = "WBP_OperableWindowGlass";
                    hatch.ColorMethod = colorMethodType.byEntity;
                    hatch.EntityData = this;

                    entities.Add(hatch);
                }
            }

            if (settings.ShowOperableWindowShowLabel)
            {
                DrawShowLabel(entities);
            }

            if (settings.ShowOperableWindowPanelIndex)
            {
                DrawPanelIndex(entities);
            }
        }

        /// <summary>
        /// Numbers the openings 1, 2, 3… in list order, and only when there are at least two. Each
        /// label is text of height 1.5, right-aligned at the top, and placed up and to the right of
        /// the first bottom point.
        /// </summary>
        private void DrawPanelIndex(List<Entity> entities)
        {
            if (DaylightOpenings.Count() > 1)
            {
                var index = 1;

                foreach (var region in DaylightOpenings)
                {
                    // Twice the profile but never less than 2: a profile of 1.5 gives 3, and a
                    // profile of 0.5 gives 2.
                    var offset = Math.Max(WindowTemplate.DefaultProfile * 2, 2);
                    var (_, bottom) = region.GetTopBottomPoints();

                    var firstPoint = bottom.First();

                    var labelPoint = new Point3D(firstPoint.X + offset, firstPoint.Y + offset);

                    var label = new Text(labelPoint, $"{index}", 1.5);
                    label.LayerName = "WBP_AssignedGlassLabels";
                    label.ColorMethod = colorMethodType.byEntity;

                    label.Alignment = Text.alignmentType.TopRight;

                    entities.Add(label);

                    index++;
                }
            }
        }

        private void DrawShowLabel(List<Entity> entities)
        {
            var temp1 = WindowTemplate.ShowLabel;
            // Description is read even when ShowLabel is set, so it must not be null. It is cut to
            // three characters only when longer than two: "Awning" gives "Awn" and "AB" stays
            // "AB".
            var temp2 = WindowTemplate.Description.Length > 2 ? WindowTemplate.Description.Substring(0, 3) : WindowTemplate.Description;

            // An empty ShowLabel is not null, so it is used as is and yields an empty label.
            var label2 = temp1 ?? temp2;

            // Placed from the lite's whole daylight opening, not from this window's openings. It
            // is inset by the same offset from the left and top edges and is bottom-left aligned
            // at that point.
            var region = MetaLite.DaylightOpeningRegion;
            var offset = Math.Max(WindowTemplate.DefaultProfile * 2, 2);
            var label = new Text(new Point3D(region.GetMinX() + offset, region.GetMaxY() - offset), $"{label2}", 3.0);

            label.LayerName = "WBP_AssignedGlassLabels";
            label.ColorMethod = colorMethodType.byEntity;

            label.Alignment = Text.alignmentType.BottomLeft;

            entities.Add(label);
        }

        /// <summary>
        /// Maps a fill setting to a hatch pattern name. "OUTLINE" is a marker that Draw tests in
        /// order to skip hatching; it is not a pattern passed to Hatch.
        /// </summary>
        internal static string PatternName(FillPatterns fill, RoamingDrawingSettings settings)
        {
            if (fill == FillPatterns.Default)
            {
                // Default defers to the general glass pattern; if that is also Default it reaches
                // the default and gives SOLID.
                fill = settings.GlassPattern;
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
                default:
                    return "SOLID";
            }
        }

        /// <summary>
        /// One arrow's insertion point and side; Draw turns the side into a rotation about the Z
        /// axis through Location.
        /// </summary>
        public class DirectionArrowMetadata
        {
            public DirectionArrowMetadata(Point3D location, Side direction)
            {
                Location = location;
                Direction = direction;
            }

            public Point3D Location { get; set; }
            public Side Direction { get; set; }
        }
    }
}
