/*
 * Models pages of elevation shop drawings. Each page holds ElevationShopDrawing items, each
 * wrapping one Elevation. A page describes itself by its single elevation's mark and description,
 * or as a numbered group when it holds several. DrawToLayout runs the title block step first and
 * the drawing block step second. DrawingMetadata gathers job-wide values: job and user names,
 * elevation metadata, name pairs and elevation details used for extra text on elevation drawings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services.ShopDrawings
{
    /// <summary>
    /// Metadata useful for generating additional information that is displayed for elevations drawings
    /// </summary>
    public class DrawingMetadata
    {
        public List<ElevationMetadata> ElevationsMetadata { get; set; } = new List<ElevationMetadata>();
        public string JobName { get; set; }
        public string UserName { get; set; }
        public List<Tuple<String, String>> ElevationNames { get; set; } = new List<Tuple<String, String>>();
        public List<UI.ShopDrawings.ElevationDetail> ElevationDetails { get; set; } = new List<UI.ShopDrawings.ElevationDetail>();
    }

    public class ElevationShopDrawing : ShopDrawing
    {
        public ElevationShopDrawing(Elevation elevation)
        {
            Elevation = elevation;
        }

        public Elevation Elevation { get; set; }
    }

    public class ElevationShopDrawingPage : ShopDrawingPage
    {
        public ElevationShopDrawingPage()
        {
            Drawings = new List<ShopDrawing>();
        }

        /// <summary>
        /// Starts a page with exactly one elevation drawing. pageNumber becomes SheetNumber, which
        /// Description also uses as the group number once the page holds more than one drawing.
        /// </summary>
        public ElevationShopDrawingPage(Elevation elevation, int pageNumber) : this()
        {
            Drawings.Add(new ElevationShopDrawing(elevation));
            SheetNumber = pageNumber;
        }

        public User User { get; set; }

        public int SheetNumber { get; set; }
        public int TotalSheets { get; set; }
        public string TitleBlockFilePath { get; set; }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                // No drawings gives null. One drawing gives that elevation's mark and description,
                // and that drawing must be an ElevationShopDrawing or the cast throws. Two or more
                // give a numbered group: SheetNumber 3 yields "Elevation Group 3".
                if (Drawings.Count == 0)
                    return null;
                else if (Drawings.Count == 1)
                    return Elevation.GetMarkAndDescription(((ElevationShopDrawing)Drawings.First()).Elevation);
                else
                    return $"Elevation Group {SheetNumber}";
            }
        }

        public override void DrawToLayout()
        {
            AddTitleBlockIfRequested();
            AddDrawingBlocks();
        }

        private void AddTitleBlockIfRequested()
        {
            var selectedTitleBlockFile = TitleBlockFilePath;
        }

        private void AddDrawingBlocks()
        {
        }
    }
}
