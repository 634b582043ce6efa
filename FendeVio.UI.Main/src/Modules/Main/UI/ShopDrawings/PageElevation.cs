/*
 * Describes one elevation as placed on a printed page: a rendered bitmap, its size in drawing
 * units, its position and drawn size on the page, and the entities it came from.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using System.Drawing;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class PageElevation
    {
        public string ElevationId { get; set; }
        public Bitmap Bitmap { get; set; }
        public double EntityWidth { get; set; }
        public double EntityHeight { get; set; }
        public double XPositionOnPage { get; set; }
        public double YPositionOnPage { get; set; }
        public double WidthOnPage { get; set; }
        public double HeightOnPage { get; set; }
        public List<Entity> Entities { get; set; }
    }
}
