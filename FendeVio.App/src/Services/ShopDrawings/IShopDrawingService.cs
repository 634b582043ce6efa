/*
 * Declares the shop drawing operations: loading detail and system detail blocks for elevations
 * into a document, placing elevations and details onto pages, and setting a document's layers. In
 * ShopDrawingService, GenerateDetailShopDrawingPages lays out the result of the last
 * CompileDetailDrawings call, so compiling must come first.
 */
using System.Collections.Generic;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using FendeVio.Entities;
using System.Threading.Tasks;
using FendeVio.App.Views.ShopDrawings;

namespace FendeVio.App.Services.ShopDrawings
{
    public interface IShopDrawingService
    {
        Task<List<DetailDrawing>> CompileSystemDetailDrawings(vdDocument doc, List<ElevationModel> elevations);

        List<DetailShopDrawingPage> GenerateSystemDetailShopDrawingPages(vdDocument doc, List<DetailDrawing> systemDetails);

        Task<List<DetailDrawing>> CompileDetailDrawings(vdDocument document, IEnumerable<ElevationModel> elevations);

        List<DetailShopDrawingPage> GenerateDetailShopDrawingPages(vdDocument doc, ShopDrawingSettings shopDrawingSettings);

        List<ElevationShopDrawingPage> GroupElevationDrawingsOnPages(List<ElevationDrawing> drawingBlocks, Box printableArea, double desiredScale);

        void InitializeDocument(vdDocument d, DrawingSettings drawingSettings, ShopDrawingSettings shopDrawingSettings);
    }
}
