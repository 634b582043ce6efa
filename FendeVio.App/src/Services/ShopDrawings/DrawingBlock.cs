/*
 * Base for types that carry a VectorDraw block definition.
 */
using VectorDraw.Professional.vdPrimaries;

namespace FendeVio.App.Services.ShopDrawings
{
    public abstract class DrawingBlock
    {
        public vdBlock Block { get; set; }
    }
}
