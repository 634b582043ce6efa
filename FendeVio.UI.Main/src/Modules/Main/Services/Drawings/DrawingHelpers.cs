/*
 * Builds shared drawing content on Eyeshot block, layer, line-type and hatch collections: a door
 * handle block, a direction arrow block, print colouring for layers, and a swap of glass hatch
 * pattern names between SOLID and SOLID_HACK. SetLineTypes, AddLayers and AddGlassReflectionBlock
 * pass their work straight to ElevationDrawingDocument. The two hatch methods undo each other, and
 * both leave out the blocks named by ReflectionBlock and RootBlock.
 */
using System;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Drawing;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.ShopDrawings;

namespace FendeVio.Modules.Main.Services.Drawings
{
    /// <summary>
    /// Helpers for adding blocks, layers, line types and hatch patterns to drawings.
    /// </summary>
    public static class DrawingHelpers
    {
        /// <summary>
        /// These block names are skipped by both hatch pattern swaps, so hatches inside these two
        /// blocks keep their pattern names.
        /// </summary>
        public const string ReflectionBlock = "ReflectionBlock";
        public const string RootBlock = "RootBlock";

        public static void AddGlassReflectionBlock(BlockKeyedCollection blocks)
        {
            ElevationDrawingDocument.AddGlassReflectionBlock(blocks);
        }

        public static void AddDoorHandleBlock(BlockKeyedCollection blocks)
        {
            // Traced with these values, the handle is a closed C-shaped band, 1 unit thick, 10
            // tall and 4 wide, open toward +x. Its outer edge runs at x = -4.5 and its inner edge
            // at x = -3.5. The corners are rounded with radius 2 outside and radius 1 inside.
            // Half-circle caps of radius 0.5 close the two arm ends at x = -0.5.
            var doorHandleBlock = new Block("WBP_DoorHandleBlock");
            var radius = 2.0;
            var width = 4.0;
            var left = -0.5;
            var top = 0.5;

            var topEdge = new Line(new Point3D(left, top), new Point3D(left - (width - radius), top));
            var topOuterArc = new Arc(new Point3D(left - (width - radius), top - radius), new Point3D(left - (width - radius), top), new Point3D(left - width, top - radius));
            var outerEdge = new Line(new Point3D(left - width, top - radius), new Point3D(left - width, top - (10 - radius)));
            var bottomOuterArc = new Arc(new Point3D(left - (width - radius), top - (10 - radius)), new Point3D(left - width, top - (10 - radius)), new Point3D(left - (width - radius), top - 10));
            var bottomEdge = new Line(new Point3D(left - (width - radius), top - 10), new Point3D(left, top - 10));
            var bottomCap = new Arc(new Point3D(left, top - 9.5), 0.5, -Math.PI / 2, Math.PI / 2);
            var bottomInnerEdge = new Line(new Point3D(left, top - 9), new Point3D(left - (width - radius), top - 9));
            var bottomInnerArc = new Arc(Plane.XY, new Point3D(left - (width - radius), top - (10 - radius)), radius - 1, new Point3D(left - (width - radius), top - 9), new Point3D(left - (width - 1), top - (10 - radius)), true);
            var innerEdge = new Line(new Point3D(left - (width - 1), top - (10 - radius)), new Point3D(left - (width - 1), top - radius));
            var topInnerArc = new Arc(Plane.XY, new Point3D(left - (width - radius), top - radius), radius - 1, new Point3D(left - (width - 1), top - radius), new Point3D(left - (width - radius), top - 1), true);
            var topInnerEdge = new Line(new Point3D(left - (width - radius), top - 1), new Point3D(left, top - 1));
            var topCap = new Arc(new Point3D(left, top - 0.5), 0.5, -Math.PI / 2, Math.PI / 2);
            // Each curve starts where the one before it ends. For example, topEdge ends at (-2.5,
            // 0.5), where topOuterArc begins, and topCap ends at (-0.5, 0.5), where topEdge
            // starts. Keeping this order makes the composite one continuous closed loop.
            var doorHandleOutline = new CompositeCurve(new ICurve[]
            {
                topEdge, topOuterArc, outerEdge, bottomOuterArc, bottomEdge, bottomCap,
                bottomInnerEdge, bottomInnerArc, innerEdge, topInnerArc, topInnerEdge, topCap
            });
            doorHandleOutline.LayerName = "WBP_Door";
            doorHandleBlock.Entities.Add(doorHandleOutline);

            blocks.Add(doorHandleBlock);
        }

        public static void AddDirectionArrowBlock(
            BlockKeyedCollection blocks, 
            bool isShopDrawings = false)
        {
            var directionArrowBlock = new Block("WBP_DirectionArrowBlock");

            // fan swing
            var swing = new devDept.Eyeshot.Entities.LinearPath(
                new devDept.Geometry.Point3D(-6, 0),
                new devDept.Geometry.Point3D(6, 0),
                new devDept.Geometry.Point3D(4, 2),
                new devDept.Geometry.Point3D(6, 0),
                new devDept.Geometry.Point3D(4, -2))
            {
                LayerName = "WBP_OperableWindowSwing",
                LineWeight = isShopDrawings ? 0.25f : 3.0f,
                LineWeightMethod = colorMethodType.byLayer,
                LineTypeName = null,
                LineTypeMethod = colorMethodType.byLayer,
            };
            directionArrowBlock.Entities.Add(swing);
            blocks.Add(directionArrowBlock);
        }

        /// <summary>
        /// Sets line types and hatch patterns used by the elevation drawings.
        /// </summary>
        /// <param name="lineTypes"></param>
        /// <param name="hatchPatterns"></param>
        /// <param name="scaleDown"></param>
        public static void SetLineTypes(
            LineTypeKeyedCollection lineTypes, 
            HatchPatternKeyedCollection hatchPatterns, 
            float scaleDown = 1)
        {
            ElevationDrawingDocument.SetLineTypes(lineTypes, hatchPatterns, scaleDown);
        }

        public static void AddLayers(
            LayerKeyedCollection layers,
            RoamingDrawingSettings roamingDrawingSettings,
            bool isDisposing = false,
            ColorDisplay colorDisplay = ColorDisplay.TrueColor,
            bool exportInvisibleLayers = false)
        {
            ElevationDrawingDocument.AddLayers(layers, roamingDrawingSettings, isDisposing, exportInvisibleLayers);
        }

        /// <summary>
        /// Some layers look colorful on the screen, but are intended to always be black.
        /// The layers colored black means that drawings look better when printed.
        /// </summary>
        /// <param name="layers"></param>
        /// <param name="colorMode"></param>
        /// <param name="isShopDrawing"></param>
        public static void ColorLayersBlack(
            LayerKeyedCollection layers, 
            ColorDisplay colorMode,
            bool isShopDrawing)
        {
            // Every layer gets a line weight of 0.15 whatever the mode. In black-and-white mode
            // every layer turns black. In colour mode, shop drawings turn only white layers black,
            // and all other cases keep the layer colour.
            foreach (var layer in layers)
            {
                layer.LineWeight = 0.15f;
                if (colorMode == ColorDisplay.BlackAndWhite)
                {
                    layer.Color = Color.Black;
                }
                else if (isShopDrawing)
                {
                    // ToArgb compares only the packed colour value. A white layer colour built
                    // from RGB values therefore still matches, whereas Color equality would also
                    // compare how the colour was named. A white with alpha below 255 does not
                    // match.
                    if (layer.Color.ToArgb() == Color.White.ToArgb())
                    {
                        layer.Color = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// A problem with Eyeshot is that its hatch pattern SOLID can't be displayed consistently in other view control objects.
        /// Since we need to display glass in some view sheet layouts, we changed these to say SOLID_HACK until they are about to be printed.
        /// </summary>
        /// <param name="elevationDrawingsControl"></param>
        public static void ChangeHatchSolidToSolidHack(CalvobexDrawings elevationDrawingsControl)
        {
            // Only hatch entities on the WBP_AssignedGlass or WBP_Glass layers are changed, and
            // only when their pattern is exactly "SOLID". Other hatches and layers keep their
            // patterns.
            var congealedBlocks = elevationDrawingsControl.Blocks.Where(b => b.Name != ReflectionBlock && b.Name != RootBlock);
            if (congealedBlocks != null)
            {
                foreach (var block in congealedBlocks)
                {
                    var glassHatches = block.Entities
                        .Where(e => e is devDept.Eyeshot.Entities.Hatch && (e.LayerName == "WBP_AssignedGlass" || e.LayerName == "WBP_Glass")).Cast<devDept.Eyeshot.Entities.Hatch>();
                    foreach (var glassHatch in glassHatches)
                    {
                        if (glassHatch.PatternName == "SOLID")
                            glassHatch.PatternName = "SOLID_HACK";
                    }

                    // Each block's entities are regenerated after the renaming, so the new pattern
                    // name takes effect in the displayed geometry.
                    block.Entities.Regen();
                }
            }
        }

        /// <summary>
        /// This reverses ChangeHatchSolidToSolidHack over the same blocks and layers. It changes
        /// only hatches named "SOLID_HACK", so running it when no swap was made changes nothing.
        /// </summary>
        public static void ChangeHatchSolidHackBackToSolid(CalvobexDrawings elevationDrawingsControl)
        {
            var congealedBlocks = elevationDrawingsControl.Blocks.Where(b => b.Name != ReflectionBlock && b.Name != RootBlock);
            if (congealedBlocks != null)
            {
                foreach (var block in congealedBlocks)
                {
                    var glassHatches = block.Entities
                        .Where(e => e is devDept.Eyeshot.Entities.Hatch && (e.LayerName == "WBP_AssignedGlass" || e.LayerName == "WBP_Glass")).Cast<devDept.Eyeshot.Entities.Hatch>();
                    foreach (var glassHatch in glassHatches)
                    {
                        if (glassHatch.PatternName == "SOLID_HACK")
                            glassHatch.PatternName = "SOLID";
                    }

                    block.Entities.Regen();
                }
            }
        }

        /// <summary>
        /// The indexer requires that a layer named "Default" already exists in the collection. The
        /// six glass layers are added in black, except the reflection layer, which uses the "Dash"
        /// line type, and the label layer, which is red.
        /// </summary>
        internal static void AddLayersForGlassDrawings(LayerKeyedCollection layers)
        {
            layers["Default"].Color = Color.Black;
            layers.Add(new Layer("WBP_Glass", Color.Black));
            layers.Add(new Layer("WBP_AssignedGlass", Color.Black));
            layers.Add(new Layer("WBP_GlassReflection", Color.Black, "Dash"));
            layers.Add(new Layer("WBP_GlassLocations", Color.Black));
            layers.Add(new Layer("WBP_GlassDimensions", Color.Black));
            layers.Add(new Layer("WBP_AssignedGlassLabels", Color.Red));
        }
    }
}
