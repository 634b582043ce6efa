/*
 * Draws a job's single elevation into a VectorDraw document the way the drawing export does:
 * layers and dimension styles first, then the elevation. It then checks the glass and metal
 * polylines by label and layer, the corners of two metal pieces, a top dimension and the title
 * text. Finally it writes a DXF file and checks its contents.
 */
using System;
using System.IO;
using System.Linq;
using FendeVio.Entities;
using FendeVio.Services.Drawing;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdFigures;
using Xunit;

namespace Estimating.Tests.V15Logic
{
    /// <summary>
    /// The elevation drawing, made as the drawing export makes it, on the VectorDraw stand-in. Saving
    /// as DWG goes through vdxFcnv, which needs WinForms, so only the DXF file is written here.
    /// </summary>
    public class ElevationDrawingTests : IDisposable
    {
        /// <summary>
        /// Gives each test its own folder and job, removed on Dispose.
        /// </summary>
        readonly V15Root root = new V15Root();

        public void Dispose() => root.Dispose();

        [Fact]
        public void DrawsEveryCutOnItsLayerAndSavesADxf()
        {
            // Single fails unless the job has exactly one elevation.
            var elevation = root.LoadJob(root.AddJob()).Elevations.Single();
            using (var component = new vdDocumentComponent())
            {
                var document = component.Document;
                var drawing = new ElevationDrawingService();
                var settings = new DrawingSettings();
                // The layers and dimension styles are set up before DrawElevation, which puts
                // entities on LayerGlass, LayerMetal and LayerDimsTop.
                drawing.CreateLayers(document);
                drawing.SetDimensionStyles(document, settings);
                drawing.DrawElevation(elevation, document, settings);

                // ToDictionary throws on a repeated label, so every polyline label must be unique.
                var polylines = document.Model.Entities.OfType<vdPolyline>().ToDictionary(p => p.Label);
                // Two glass labels, each with two polylines, compared in ordinal order.
                Assert.Equal(new[] { "g1#1", "g1#2", "g2#1", "g2#2" },
                    polylines.Values.Where(p => p.Layer.Name == "LayerGlass").Select(p => p.Label).OrderBy(l => l, StringComparer.Ordinal));
                Assert.Equal(9, polylines.Values.Count(p => p.Layer.Name == "LayerMetal"));
                // The head over panel 1 runs from the left jamb to the mullion, 2" deep at the top.
                Assert.Equal(new[] { (2.0, 84.0), (50.0, 84.0), (50.0, 82.0), (2.0, 82.0) },
                    polylines["hd1"].VertexList.Take(4).Select(p => (p.x, p.y)));
                // The mullion v1 is 2" wide, from x 50 to 52, and runs the full height, from y 84
                // down to 0.
                Assert.Equal(new[] { (50.0, 84.0), (52.0, 84.0), (52.0, 0.0), (50.0, 0.0) },
                    polylines["v1"].VertexList.Take(4).Select(p => (p.x, p.y)));
                Assert.Contains(document.Model.Entities.OfType<vdDimension>(), d => d.Layer.Name == "LayerDimsTop");
                Assert.Contains("Storefront 2 x 4-1/2", document.Model.Entities.OfType<vdMText>().Single().TextString);

                var file = Path.Combine(root.Folder, "Front.dxf");
                // SaveDocument returns true once the file is written.
                Assert.True(new SaveDocumentHelper().SaveDocument(document, file));
                var dxf = File.ReadAllLines(file).Select(l => l.Trim()).ToList();
                // 4 glass and 9 metal polylines give 13 POLYLINE entries.
                Assert.Equal(13, dxf.Count(l => l == "POLYLINE"));
                Assert.Contains("LayerMetal", dxf);
                // A DXF file ends with an EOF line.
                Assert.Equal("EOF", dxf.Last());
            }
        }
    }
}
