using System;
using System.Collections.Generic;
using System.Linq;
using ElevationFramingMetadata = FendeVio.Core.Metadata.ElevationMetadata;

using FendeVio.Models;
using FendeVio.Modules.Main.UI.ShopDrawings;

namespace FendeVio.Modules.Main.Services.ShopDrawings
{
    /// <summary>
    /// Job and elevation data gathered for a drawing set.
    /// </summary>
    public class DrawingMetadata
    {
        public string JobName { get; set; }
        public string UserName { get; set; }

        public List<ElevationFramingMetadata> ElevationsMetadata { get; set; }
            = new List<ElevationFramingMetadata>();

        /// <summary>
        /// Each pair holds two strings per elevation; the code gives no meaning for either item.
        /// </summary>
        public List<Tuple<string, string>> ElevationNames { get; set; } = new List<Tuple<string, string>>();

        public List<ElevationDetail> ElevationDetails { get; set; } = new List<ElevationDetail>();
    }

    /// <summary>
    /// A shop drawing backed by a single Elevation.
    /// </summary>
    public class ElevationShopDrawing : ShopDrawing
    {
        public ElevationShopDrawing(Elevation elevation)
        {
            Elevation = elevation;
        }

        /// <summary>
        /// The model backing this drawing.
        /// </summary>
        public Elevation Elevation { get; set; }
    }

    /// <summary>
    /// One page of a print set of pdf pages.  The page might contain multiple ElevationShopDrawings, each
    /// of which is backed by a single Elevation.
    /// </summary>
    public class ElevationShopDrawingPage : ShopDrawingPage
    {
        /// <summary>
        /// Used to create blank shop drawing pages for PDF set editing
        /// </summary>
        public ElevationShopDrawingPage()
        {
            // The base constructor already creates this list; this replaces it with a new empty
            // one.
            Drawings = new List<ShopDrawing>();
        }

        /// <summary>
        /// Used to create a shop drawing page for a single elevation
        /// </summary>
        public ElevationShopDrawingPage(Elevation elevation, int pageNumber) : this()
        {
            Drawings.Add(new ElevationShopDrawing(elevation));

            // The page number given to this constructor is stored as SheetNumber.
            SheetNumber = pageNumber;
        }

        public User User { get; set; }

        // Sheet number
        public int SheetNumber { get; set; }

        // Total sheet count
        public int TotalSheets { get; set; }
        public string TitleBlockFilePath { get; set; }
        
        public override string Description
        {
            get
            {
                // An empty page has no description. A single drawing uses its elevation's mark and
                // description, and grouped pages are named by sheet number.
                if (Drawings.Count == 0) return null;
                // Throws InvalidCastException if the only drawing is not an ElevationShopDrawing.
                if (Drawings.Count == 1) return Elevation.GetMarkAndDescription(((ElevationShopDrawing)Drawings.First()).Elevation);
                return $"Elevation Group {SheetNumber}";
            }
        }

        /// <summary>
        /// This version doesn't query drawing metadata.
        /// </summary>
        public override void DrawToLayout()
        {
            AddTitleBlockIfRequested();
            AddDrawingBlocks();
        }

        private void AddTitleBlockIfRequested()
        {
            if (TitleBlockFilePath == null)
            {
                return;
            }
        }

        private void AddDrawingBlocks()
        {
        }
    }
}
