/*
 * Base for one drawing on a page, held as a block insert.
 */
using VectorDraw.Professional.vdFigures;

namespace FendeVio.App.Services.ShopDrawings
{
    public abstract class ShopDrawing
    {
        protected ShopDrawing()
        { }

        public vdInsert Insert { get; set; }
    }
}
