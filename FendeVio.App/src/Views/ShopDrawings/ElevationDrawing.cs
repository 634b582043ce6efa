/*
 * A DrawingBlock that also carries an Elevation entity.
 */
using FendeVio.App.Services.ShopDrawings;
using FendeVio.Entities;

namespace FendeVio.App.Views.ShopDrawings
{
    public class ElevationDrawing : DrawingBlock
    {
        public Elevation Elevation { get; set; }
    }
}
