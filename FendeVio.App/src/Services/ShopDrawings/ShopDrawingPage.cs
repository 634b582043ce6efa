/*
 * Base for one sheet of output: the window clears a layout and calls DrawToLayout for each page,
 * and Description names the sheet and also serves as its PDF file name.
 */
using System.Collections.Generic;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdPrimaries;
using FendeVio.Entities;

namespace FendeVio.App.Services.ShopDrawings
{
    public abstract class ShopDrawingPage
    {
        public ShopDrawingPage()
        {
            Drawings = new List<ShopDrawing>();
        }

        public List<ShopDrawing> Drawings { get; set; }

        public Box DrawingArea { get; set; }

        public Company Company { get; set; }

        public abstract string Description { get; }

        public abstract void DrawToLayout(vdLayout layout, ShopDrawingSettings settings);
    }
}
