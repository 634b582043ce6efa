/*
 * COM-visible contract for drawing an elevation into a VectorDraw vdDocument, creating its layers,
 * and drawing or refreshing glass information and glass hatches.
 */
using System.Runtime.InteropServices;

using VectorDraw.Professional.vdObjects;

using FendeVio.Entities;

namespace FendeVio.Services.Drawing
{
    [Guid("1c9afb05-3780-4027-8c7d-f116e258ab08")]
    [ComVisible(true)]
    public interface IElevationDrawingService
    {
        /// <summary>
        /// DrawElevation also receives its own settings argument, separate from this settable
        /// property.
        /// </summary>
        DrawingSettings DrawingSettings { get; set; }
        void DrawElevation(Elevation elevation, vdDocument document, DrawingSettings settings);
        void CreateLayers(vdDocument document);
        void DrawGlassInformation(vdDocument document, Elevation elevation);
        void UpdateGlassHatches(vdDocument document, Elevation elevation);
    }
}
