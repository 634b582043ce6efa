/*
 * Draws a 2D front-view cross-section of a glass product in an Eyeshot viewport, with one column
 * per layer laid left to right along X from 0. Drawing waits until the control has first rendered,
 * and then reruns whenever the product, unit system or display format dependency properties
 * change. Each redraw clears all entities and rebuilds the lite, spacer and interlayer hatches,
 * the surface numbers, a leader with a description for each layer, and an overall thickness
 * dimension.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Metadata;
using FendeVio.Core.Util;
using Fract = ValvoTec.Controls.Input.MeasurementUtils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using FendeVio.Models;
using FendeVio.UI.Main.UI.Glass;

namespace FendeVio.UI.Main.Glass;

public class GlassBuilderViewer : Design
{
    /// <summary>
    /// Stays false until ContentRendered fires, because property-changed callbacks can arrive
    /// before the viewport is ready to draw.
    /// </summary>
    private bool _rendered;
    private Plane _textPlane = Plane.XY;

    public GlassBuilderViewer()
    {
        // Registers the "SOLID" pattern as one line with zero spacing, which fills the region;
        // every Hatch below looks this pattern up by name.
        var solidLine = new HatchPatternLine(0.0, Point2D.Origin, 0.0, 0.0);
        HatchPatterns.Add(new HatchPattern("SOLID", new[] { solidLine }));
        ContentRendered += GlassBuilderViewer_ContentRendered;
    }

    private void GlassBuilderViewer_ContentRendered(object sender, EventArgs e)
    {
        _rendered = true;
        // The layers run along X and are 6 units tall in Y, so the cross-section is only readable
        // in the Front view.
        Camera.Rotation = viewType.Front;
        DrawGlassProduct();
    }

    public GlassProduct GlassProduct
    {
        get => (GlassProduct)GetValue(GlassProductProperty);
        set => SetValue(GlassProductProperty, value);
    }

    public static readonly DependencyProperty GlassProductProperty =
        DependencyProperty.Register("GlassProduct", typeof(GlassProduct), typeof(GlassBuilderViewer),
            new PropertyMetadata(OnGlassProductChanged));

    private static void OnGlassProductChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((GlassBuilderViewer)d).DrawGlassProduct();

    public bool IsMetric
    {
        get => (bool)GetValue(IsMetricProperty);
        set => SetValue(IsMetricProperty, value);
    }

    public string MeasurementDisplayFormat
    {
        get => (string)GetValue(MeasurementDisplayFormatProperty);
        set => SetValue(MeasurementDisplayFormatProperty, value);
    }
    /// <summary>
    /// Both this property and MeasurementDisplayFormat reuse OnGlassProductChanged, so switching
    /// units or format also triggers a full redraw.
    /// </summary>
    public static readonly DependencyProperty IsMetricProperty =
        DependencyProperty.Register("IsMetric", typeof(bool), typeof(GlassBuilderViewer),
            new PropertyMetadata(false, OnGlassProductChanged));

    public static readonly DependencyProperty MeasurementDisplayFormatProperty =
        DependencyProperty.Register("MeasurementDisplayFormat", typeof(string), typeof(GlassBuilderViewer),
            new PropertyMetadata("Fractional", OnGlassProductChanged));
    internal void DrawGlassProduct()
    {
        if (!_rendered)
        {
            return;
        }

        // Clearing first means each call rebuilds the whole drawing, so repeated property changes
        // never stack duplicate entities.
        Entities.Clear();

        if (GlassProduct == null)
        {
            Invalidate();
            ZoomFit(10);
            Invalidate();
            return;
        }

        var surfaceNumber = 1;
        var layerNumber = 0;
        double currentX = 0;

        // With no layers, the bound product is given one lite at its own thickness, or 0.25 when
        // that thickness is not positive; this changes the product object itself.
        if (GlassProduct.Layers == null)
        {
            GlassProduct.Layers = new List<GlassProductLayer>(1)
            {
                new FendeVio.Models.LiteLayer(GlassProduct.Thickness > 0 ? GlassProduct.Thickness : .25)
            };
        }

        foreach (var layer in GlassProduct.Layers)
        {
            layerNumber++;
            // It passes the layer's right edge, and DrawLeader subtracts half the thickness to
            // reach the layer's centre.
            DrawLeader(layerNumber, currentX + layer.Thickness, layer);
            if (layer is FendeVio.Models.LiteLayer lite)
            {
                var lineCounter = new LinearPath(currentX, 0, lite.Thickness, 6);

                var scrollBox = new Hatch("SOLID", lineCounter, Plane.XY);
                scrollBox.ColorMethod = colorMethodType.byEntity;
                scrollBox.Color = System.Drawing.Color.DodgerBlue;
                Entities.Add(scrollBox);
                // Each lite gets a surface number on both faces, so a lite, a spacer and a lite
                // are numbered 1 and 2, then 3 and 4; spacers and interlayers add no numbers.
                Entities.Add(new Text(_textPlane, new Point3D(currentX, 0, 0.1), surfaceNumber.ToString(),
                    0.1,
                    Text.alignmentType.MiddleCenter) { Color = System.Drawing.Color.White, ColorMethod = colorMethodType.byEntity });
                surfaceNumber++;

                currentX += lite.Thickness;
                Entities.Add(new Text(_textPlane, new Point3D(currentX, 0, 0.1), surfaceNumber.ToString(),
                    0.1,
                    Text.alignmentType.MiddleCenter) { Color = System.Drawing.Color.White, ColorMethod = colorMethodType.byEntity });
                surfaceNumber++;
            }
            else if (layer is FendeVio.Models.InsulatingLayer insLayer)
            {
                var linePath = new LinearPath(currentX, 0.1, insLayer.Thickness, .5);
                var box = new Hatch("SOLID", linePath, Plane.XY);
                box.ColorMethod = colorMethodType.byEntity;
                box.Color = System.Drawing.Color.Gray;
                Entities.Add(box);
                // The second spacer bar sits at y 5.4, which mirrors the bottom bar's 0.1 offset
                // from the 6-unit top.
                var linePath2 = new LinearPath(currentX, 6 - .6, insLayer.Thickness, .5);
                var box2 = new Hatch("SOLID", linePath2, Plane.XY);
                box2.ColorMethod = colorMethodType.byEntity;
                box2.Color = System.Drawing.Color.Gray;
                Entities.Add(box2);
                currentX += insLayer.Thickness;

            }
            else if (layer is LaminatingLayer l)
            {
                var lineCounter = new LinearPath(currentX, 0, l.Thickness, 6);
                var layerHatch = new Hatch("SOLID", lineCounter, Plane.XY);
                layerHatch.ColorMethod = colorMethodType.byEntity;
                layerHatch.Color = System.Drawing.Color.Yellow;
                Entities.Add(layerHatch);
                currentX += l.Thickness;
            }
        }

        // The dimension spans from x 0 to the summed layer thicknesses at y 6.2, just above the
        // glass. Its text is replaced with GlassProduct.Thickness as a fraction, so the label and
        // the drawn span can differ.
        var ld = new LinearDim(_textPlane, new Point2D(0, 6 + 0.2), new Point2D(currentX, 6 + 0.2),
            new Point2D((currentX / 2.0) + 1, 7), .2);
        ld.ColorMethod = colorMethodType.byEntity;
        ld.Color = System.Drawing.Color.White;
        ld.Precision = 4;
        ld.TextOverride = Fract.MakeFraction(MathEx.RoundToPrecision(GlassProduct.Thickness, 4)) + " OA";
        Entities.Add(ld);
        // Centres the "Surfaces" caption under the overall width, just below the bottom edge at y
        // -0.22.
        var point = new Line(ld.ExtLine1, ld.ExtLine2).MidPoint;
        Entities.Add(new Text(_textPlane, new Point3D(point.X, -0.22, 0.1), "Surfaces",
            0.1, Text.alignmentType.MiddleCenter) { Color = System.Drawing.Color.White, ColorMethod = colorMethodType.byEntity });
        ZoomFit(10);
        Invalidate();
    }

    /// <summary>
    /// Adds one leader and one multiline description for a layer; layerNumber is 1-based.
    /// </summary>
    private void DrawLeader(int layerNumber, double currentX, GlassProductLayer layer)
    {
        // Calculate spacing between leaders dynamically
        double lastLeaderPoint = 6.0 - 6.0 / (GlassProduct.Layers.Count + 1) * layerNumber;
        // Find midpoint of the glass layer to attach the leader to
        var leaderAttachmentPoint = currentX - (layer.Thickness / 2.0);
        // The end point's X simplifies to 2.0, so every leader ends at x 2 and all the description
        // texts line up in one column at x 2.05.
        var leader = new Leader(_textPlane,
            new Point3D(leaderAttachmentPoint, lastLeaderPoint, 0.1),
            new Point3D(leaderAttachmentPoint + 2.0 - leaderAttachmentPoint, lastLeaderPoint, 0.1))
        {
            ArrowheadSize = 0.1,
        };
        leader.ColorMethod = colorMethodType.byEntity;
        leader.Color = System.Drawing.Color.White;
        Entities.Add(leader);

        var text = new MultilineText(_textPlane, new Point3D(leader.LastPoint.X + 0.05, leader.LastPoint.Y, 0.1),
            GlassProductLayerDescriptionGenerator.DescribeLayer(layer, IsMetric, MeasurementDisplayFormat),
            4,
            0.1, 
            0.14,
            Text.alignmentType.TopLeft)
        { Color = System.Drawing.Color.White, ColorMethod = colorMethodType.byEntity };
        Entities.Add(text);
    }
}
