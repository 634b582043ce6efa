using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services.ShopDrawings
{
    /// <summary>
    /// Base class for drawing objects placed on shop drawing pages, such as details or elevations.
    /// </summary>
    public abstract class ShopDrawing
    {
        protected ShopDrawing()
        {
        }
    }

    /// <summary>
    /// Base class for shop drawing pages
    /// </summary>
    public abstract class ShopDrawingPage
    {
        /// <summary>
        /// Every page starts with an empty, never null, drawing list.
        /// </summary>
        public ShopDrawingPage()
        {
            Drawings = new List<ShopDrawing>();
        }

        public List<ShopDrawing> Drawings { get; set; }

        /// <summary>
        /// Metadata for the elevations rendered on this page
        /// </summary>
        public ElevationMetadata ElevationMetadata { get; set; }

        /// <summary>
        /// Metadata for all elevations, even those not associated with this specific drawing page
        /// </summary>
        public List<ElevationMetadata> ElevationsMetadata { get; set; }

        /// <summary>
        /// A description of the drawings placed on this drawing page.
        /// </summary>
        public abstract string Description { get; }

        public abstract void DrawToLayout();
    }

    /// <summary>
    /// Describes a detail drawing read from a CAD file.
    /// </summary>
    public class DetailShopDrawing : ShopDrawing
    {
        public string FileLocation { get; set; }

        public string Label { get; set; }

        public string FramingSystemDescription { get; set; }

        public DateTime LastReadFromDisk { get; set; }

        public double Height { get; set; }
    }

    /// <summary>
    /// A shop drawing page holding the details of a framing system.
    /// </summary>
    public class DetailShopDrawingPage : ShopDrawingPage
    {
        /// <summary>
        /// Paper-space sizes use 100 units per inch, so 0.1 here is a tenth of an inch only if it
        /// is measured in inches.
        /// </summary>
        private const double SpaceBetweenDetailAndCalloutLabel = 0.1;
        private const int UNITS_PER_INCH_ON_PAPER = 100;

        public string SystemDescription { get; set; }
        public double HeadingTextHeight { get; set; }
        public int PageNumber { get; set; }
        public string TitleBlockFilePath { get; set; }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                // Only continuation pages get a suffix; for example "Storefront" on page 2 becomes
                // "Storefront p2", while page 1 shows the bare description.
                if (PageNumber > 1)
                    return $"{SystemDescription} p{PageNumber}";
                else
                    return SystemDescription ?? "";
            }
        }

        /// <summary>
        /// The heading is drawn first, then the title block, then the detail blocks.
        /// </summary>
        public override void DrawToLayout()
        {
            DrawDetailPageHeading();

            AddTitleBlockIfRequested();

            AddDrawingBlocks();
        }

        private void DrawDetailPageHeading()
        {
        }

        private void AddDrawingBlocks()
        {
        }

        private void AddTitleBlockIfRequested()
        {
            var selectedTitleBlockFile = TitleBlockFilePath;
        }

        private void GenerateCalloutLabel()
        {
        }
    }
}
