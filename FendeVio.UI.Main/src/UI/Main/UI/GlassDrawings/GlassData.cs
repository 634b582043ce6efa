/*
 * Holds one glass piece's drawing data: elevation id, block name, location label, the Eyeshot
 * entities that draw it, width, height, minimum X and Y, and an Added flag.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace FendeVio.UI.Main.UI.GlassDrawings
{
    public class GlassData
    {
        public string ElevationId { get; set; }
        public string BlockName { get; set; }
        public string LocationLabel { get; set; }
        public List<Entity> Entities { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinXValue { get; set; }
        public double MinYValue { get; set; }
        public bool Added { get; set; }
    }
}
