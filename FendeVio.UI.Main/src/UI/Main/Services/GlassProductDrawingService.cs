/*
 * Draws a cross-section of a glass product into an Eyeshot Design control and renders it to an
 * image. SetupDesign must run first: it stores the metric and display-format settings that
 * DrawLeader later passes to the layer describer, and it registers the "SOLID" hatch pattern that
 * every layer fill names. DrawProduct walks the layers left to right, advancing an X cursor by
 * each thickness, and adds fills, one labelled leader per layer and an overall-thickness
 * dimension. GenerateThumbnailBytes renders whatever is currently drawn to a bitmap on a white
 * background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using FendeVio.Core.Metadata;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.UI.Main.UI.Glass;
using Color = System.Drawing.Color;

namespace FendeVio.UI.Main.Services;

public class GlassProductDrawingService
{
    /// <summary>
    /// Set by SetupDesign and read only in DrawLeader when each layer's label text is built.
    /// </summary>
    private bool _isMetric;

    public void SetupDesign(devDept.Eyeshot.Control.Design design, bool isMetric = false, string measurementDisplayFormat = "Fractional")
    {
        if (design == null)
        {
            throw new ArgumentNullException(nameof(design));
        }

        _isMetric = isMetric;
        _measurementDisplayFormat = measurementDisplayFormat;

        // Clearing blocks and layers lets the same control be set up again from an empty state.
        design.Blocks.Clear();
        design.Layers.Clear();

        // A pattern line with no dash segments; the single-line pattern registered under "SOLID"
        // is the one every Hatch in DrawProduct refers to, so SetupDesign has to precede drawing.
        HatchPatternLine solidPatternLine = new HatchPatternLine(0, Point2D.Origin, 0, 0, []);

        design.HatchPatterns.AddOrReplace(new HatchPattern(
            "SOLID",
            [solidPatternLine],
            null));

        // The front view looks straight at the XY plane, which is where all entities are placed.
        design.Camera.Rotation = viewType.Front;

        if (design.ActiveViewport != null)
        {
            // Ensure a black background for the canvas
            design.ActiveViewport.Background = new BackgroundSettings
            {
                StyleMode = backgroundStyleType.SingleColor,
                TopColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))
            };
        }
    }

    public void DrawProduct(devDept.Eyeshot.Control.Design design, GlassProduct glassProduct)
    {
        if (design == null)
        {
            throw new ArgumentNullException(nameof(design));
        }

        Color LiteColor = Color.Gray;
        Color FilmColor = Color.LightGray;
        Color LaminateColor = Color.LightGray;
        Color LeaderColor = Color.Black;
        Color TextColor = Color.Black;
        double TextHeight = 3.75; // Adjust to display correctly on the screen
        bool debugMode = false;

        // Clear any previous entities
        design.Entities.Clear();
        // A null product leaves the canvas empty but still repaints it, so the cleared entities
        // disappear from view.
        if (glassProduct == null)
        {
            design.Invalidate();
            return;
        }

        int glassLegendNumber = 1;
        int layerNumber = 0;
        double currentX = 0;

        if (glassProduct.Layers == null || glassProduct.Layers.Count == 0)
        {
            // A product without layers gets a single lite of its own thickness, or 0.25 when that
            // thickness is zero or negative; this changes the caller's product, so later draws see
            // the added layer.
            glassProduct.Layers = new List<GlassProductLayer> { new LiteLayer(glassProduct.Thickness > 0 ? glassProduct.Thickness : 0.25) };
        }

        for (int i = 0; i < glassProduct.Layers.Count; i++)
        {
            GlassProductLayer layer = glassProduct.Layers[i];
            layerNumber++;

            double thickness = layer.Thickness;

            // The leader is added before the fill and is given the layer's right edge; DrawLeader
            // subtracts half the thickness to aim at the layer's centre.
            DrawLeader(design, layerNumber, currentX + thickness, layer, glassProduct, LeaderColor);

            switch (layer)
            {
                case LiteLayer lite:
                    {
                        // Each lite is a rectangle 6 units tall whose width is its thickness,
                        // starting at the current cursor.
                        LinearPath lp = new(currentX, 0, lite.Thickness, 6);
                        Hatch hatch = new(
                            "SOLID",
                            lp,
                            Plane.XY)
                        {
                            ColorMethod = colorMethodType.byEntity,
                            Color = LiteColor
                        };
                        design.Entities.Add(hatch);
                        if (debugMode)
                            design.Entities.Add(new devDept.Eyeshot.Entities.Text(_textPlane, new Point3D(currentX, 0, 0.1), glassLegendNumber.ToString(), 0.1 * TextHeight, Text.alignmentType.BottomCenter)
                            {
                                Color = TextColor,
                                ColorMethod = colorMethodType.byEntity
                            });
                        // The legend number advances twice per lite, once for each surface, so the
                        // first lite labels 1 at its left edge and 2 at its right edge; the labels
                        // appear only in debug mode.
                        glassLegendNumber++;

                        currentX += lite.Thickness;
                        if (debugMode)
                            design.Entities.Add(new devDept.Eyeshot.Entities.Text(_textPlane, new Point3D(currentX, 0, 0.1), glassLegendNumber.ToString(), 0.1 * TextHeight, Text.alignmentType.BottomCenter)
                            {
                                Color = TextColor,
                                ColorMethod = colorMethodType.byEntity
                            });
                        glassLegendNumber++;
                        break;
                    }

                case InsulatingLayer ins:
                    {
                        // Insulating layers draw only two thin strips 0.5 tall, one at y 0.1 and
                        // one at y 5.4, leaving the space between the lites open.
                        LinearPath lp1 = new(currentX, 0.1, ins.Thickness, 0.5);
                        Hatch hatch1 = new("SOLID", lp1, Plane.XY)
                        {
                            ColorMethod = colorMethodType.byEntity,
                            Color = FilmColor
                        };
                        design.Entities.Add(hatch1);

                        LinearPath lp2 = new(currentX, 5.4, ins.Thickness, 0.5);
                        Hatch hatch2 = new("SOLID", lp2, Plane.XY)
                        {
                            ColorMethod = colorMethodType.byEntity,
                            Color = FilmColor
                        };
                        design.Entities.Add(hatch2);
                        currentX += ins.Thickness;
                        break;
                    }

                case LaminatingLayer lam:
                    {
                        LinearPath lp = new LinearPath(currentX, 0, lam.Thickness, 6);
                        Hatch hatch = new Hatch("SOLID", lp, Plane.XY)
                        {
                            ColorMethod = colorMethodType.byEntity,
                            Color = LaminateColor
                        };
                        design.Entities.Add(hatch);
                        currentX += lam.Thickness;
                        break;
                    }
            }
        }

        // The dimension spans x 0 to the final cursor, which is the sum of all layer thicknesses,
        // at y 6.2, just above the 6-unit-tall layers. Its text is replaced by the product's
        // stated Thickness, rounded to four decimals and formatted by Fract.MakeFraction, followed
        // by "OA", so the label can differ from the drawn width.
        LinearDim pi3Drawing = new LinearDim(_textPlane, new Point2D(0, 6.2), new Point2D(currentX, 6.2), new Point2D(currentX / 2 + 1, 6.5), 0.1 * TextHeight)
        {
            ColorMethod = colorMethodType.byEntity,
            Color = TextColor,
            Precision = 4,
            TextOverride = $"{Fract.MakeFraction(MathEx.RoundToPrecision(glassProduct.Thickness, 4), false, 16)} OA",
        };
        design.Entities.Add(pi3Drawing);

        if (debugMode)
        {
            Point3D mid = new Line(pi3Drawing.ExtLine1, pi3Drawing.ExtLine2).MidPoint;
            design.Entities.Add(new devDept.Eyeshot.Entities.Text(_textPlane, new Point3D(mid.X, -0.22, 0.1 * TextHeight), "Surfaces", 0.1 * TextHeight, Text.alignmentType.BottomCenter)
            {
                Color = TextColor,
                ColorMethod = colorMethodType.byEntity
            });

        }

        // Frames all the entities just added before the repaint.
        design.ZoomFit();
        design.Invalidate();
    }

    public Image GenerateThumbnailBytes(devDept.Eyeshot.Control.Design design, int width = 256, int height = 256, bool hideReferenceChrome = false)
    {
        if (design == null)
        {
            throw new ArgumentNullException(nameof(design));
        }

        Viewport viewport = design.ActiveViewport;

        // A white background for the image, which replaces the black canvas background that
        // SetupDesign set on this viewport.
        viewport.Background = new BackgroundSettings
        {
            StyleMode = backgroundStyleType.SingleColor,
            TopColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
        };

        viewport.DisplayMode = displayType.Rendered;
        viewport.Width = width;
        viewport.Height = height;

        try
        {
            design.SetView(viewType.Front, true);
            design.ActiveViewport.Background.TopColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            // Make the model as large as possible in the viewport
            System.Drawing.Size viewportSize = new(width, height);
            viewport.Size = viewportSize;
            viewport.Location = new System.Drawing.Point(viewportSize.Width + 5, 0); // Makes the drawing not show when generating the image

            // Refreshes all entities so they render correctly
            design.ResetOpenBlocks();
            design.ZoomFit();

            if (hideReferenceChrome)
                HideReferenceChrome(viewport);

            design.Invalidate();
            // Renders at the viewport size set above, for example 512 by 256 when those values are
            // passed in.
            Image image = viewport.RenderToBitmap(design.ActiveViewport.Size);
            return image;
        }
        finally
        {
            // Runs whether rendering succeeds or throws, so open blocks are always reset and the
            // control is repainted.
            design.ResetOpenBlocks();
            design.Invalidate();
        }
    }

    /// <summary>
    /// Hides every grid and clears the origin symbols. Each step has its own try block, so a
    /// failure in one step still lets the other step run, and exceptions are dropped.
    /// </summary>
    private static void HideReferenceChrome(Viewport viewport)
    {
        if (viewport == null)
        {
            return;
        }

        try
        {
            var grids = viewport.Grids;
            if (grids != null)
            {
                foreach (Grid grid in grids)
                {
                    if (grid != null)
                    {
                        grid.Visible = false;
                    }
                }
            }
        }
        catch
        {
            // Best-effort cleanup.
        }

        try
        {
            viewport.OriginSymbols?.Clear();
        }
        catch
        {
            // Best-effort cleanup.
        }
    }

    private void DrawLeader(devDept.Eyeshot.Control.Design design, int layerNumber, double currentX, GlassProductLayer layer, GlassProduct glassProduct, Color color)
    {
        double textScaleFactor = 3.75;

        // Guard against empty layers
        if (glassProduct.Layers == null || glassProduct.Layers.Count == 0)
        {
            return;
        }

        // Spreads the leaders evenly downward from y 6, using the 1-based layerNumber. For
        // example, with 3 layers the step is 6/4 = 1.5, so layers 1, 2 and 3 sit at y 4.5, 3.0 and
        // 1.5.
        double layerLeaderY = 6 - 6.0 / (glassProduct.Layers.Count + 1) * layerNumber;
        // currentX arrives as the layer's right edge, so this gives the layer's centre; for
        // example, a 0.25 lite starting at 0 gives 0.25 - 0.125 = 0.125.
        double leaderLineX = currentX - layer.Thickness / 2;

        // The end point's X simplifies to leaderLineX + 2 - leaderLineX = 2, so every leader ends
        // at x 2 whatever the layer's position, and all labels line up in one column.
        Leader l = new Leader(_textPlane,
            new Point3D(leaderLineX, layerLeaderY, 0.1),
            new Point3D(leaderLineX + 2 - leaderLineX, layerLeaderY, 0.1))
        {
            ArrowheadSize = 0.1 * textScaleFactor,
            ColorMethod = colorMethodType.byEntity,
            Color = color,
        };
        design.Entities.Add(l);

        // The label starts 0.05 to the right of the leader's end, at x 2.05. Its text comes from
        // the layer describer, using the unit settings stored by SetupDesign.
        MultilineText measurement = new MultilineText(_textPlane, new Point3D(l.LastPoint.X + .05, l.LastPoint.Y, 0.1), GlassProductLayerDescriptionGenerator.DescribeLayer(layer, _isMetric, _measurementDisplayFormat), 10, 0.1 * textScaleFactor, 0.14 * textScaleFactor, Text.alignmentType.MiddleLeft)
        {
            ColorMethod = colorMethodType.byEntity,
            Color = color,
        };
        design.Entities.Add(measurement);

    }

    #region Eyeshot viewport setup

    /// <summary>
    /// All text, leaders and dimensions use the XY plane, so they lie in the same plane as the
    /// hatches.
    /// </summary>
    private readonly Plane _textPlane = Plane.XY;
    /// <summary>
    /// This default applies until SetupDesign replaces it.
    /// </summary>
    private string _measurementDisplayFormat = "Fractional";

    #endregion
}
