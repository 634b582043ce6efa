/*
 * Holds one output page's layout: its outline path and sheet, its right and bottom extents, its
 * page number and margin flag, and the elevations, glass, details and title-block entities placed
 * on it. Each list starts empty, so callers can add items without a null check.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using FendeVio.UI.Main.UI.GlassDrawings;
using System.Collections.Generic;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class PrintPage
    {
        public string Description { get; set; }
        public LinearPath PageEntity { get; set; }
        public Sheet Sheet { get; set; }
        public double RightX { get; set; }
        public double RightY { get; set; }
        public double BottomY { get; set; }        
        public int PageNumber { get; set; }
        public bool IncludeMargins { get; set; }
        public List<ElevationData> ElevationsOnPage { get; set; } = new();
        public List<GlassData> GlassOnPage { get; set; } = new();
        public List<DetailData> DetailsOnPage { get; set; } = new();
        public List<Entity> TitleBlockEntities { get; set; } = new();
    }
}
