/*
 * Holds one detail drawing's block insert, together with the label its callout circle shows and a
 * height value.
 */
using VectorDraw.Professional.vdFigures;

namespace FendeVio.App.Services.ShopDrawings
{
    public class DetailShopDrawing : ShopDrawing
    {
        public DetailShopDrawing(vdInsert insert, string label)
        {
            Insert = insert;
            Label = label;
        }

        public string Label { get; set; }

        public double Height { get; set; }
    }
}
