/*
 * Holds one elevation's id, entity list, width, height and minimum X and Y values, plus an Added
 * flag; every property is settable and starts at its default value.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class ElevationData
    {
        public string? ElevationId { get; set; }
        public List<Entity>? Entities { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double MinXValue { get; set; }

        public double MinYValue { get; set; }

        public bool Added { get; set; }

        public ElevationData()
        {
            
        }
    }
}
