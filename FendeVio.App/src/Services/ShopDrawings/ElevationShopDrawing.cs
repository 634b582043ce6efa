/*
 * Pairs an elevation entity with the block insert that draws it, for placement on an elevation
 * page.
 */
using VectorDraw.Professional.vdFigures;
using FendeVio.Entities;

namespace FendeVio.App.Services.ShopDrawings
{
    public class ElevationShopDrawing : ShopDrawing
    {
        public ElevationShopDrawing(Elevation elevation, vdInsert insert) : base()
        {
            Elevation = elevation;
            Insert = insert;
        }

        public Elevation Elevation { get; set; }
    }
}
