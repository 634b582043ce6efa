using System;
using System.Collections.Generic;
using FendeVio.Core.Metadata;

namespace FendeVio.Modules.Main.Services.ShopDrawings
{
    /// <summary>
    /// This class only exists to support derived types.
    /// </summary>
    public abstract class ShopDrawing
    {
        /// <summary>
        /// Protected, so only derived types can construct a ShopDrawing.
        /// </summary>
        protected ShopDrawing()
        {
            
        }
    }

    /// <summary>
    /// Encapsulates a single page in a shop drawings print set.
    /// This class must now be derived.
    /// </summary>
    public abstract class ShopDrawingPage
    {
        /// <summary>
        /// The setter is public, so Drawings can be replaced with null after construction.
        /// </summary>
        public List<ShopDrawing> Drawings { get; set; }

        /// <summary>
        /// There will be one or multiple Elevation or Detail ShopDrawings here.
        /// </summary>
        public ShopDrawingPage()
        {
            // Every page starts with an empty, non-null list.
            Drawings = new List<ShopDrawing>();
        }

        /// <summary>
        /// The description must be provided by derived types.
        /// </summary>
        public abstract  string Description { get; }

        /// <summary>
        /// This must be overridden by derived types.
        /// </summary>
        public abstract void DrawToLayout();

        public ElevationMetadata ElevationMetadata { get; set; }

        public List<ElevationMetadata> ElevationsMetadata { get; set; }
    }

    /// <summary>
    /// Class that encapsulates a Detail ShopDrawing.
    /// </summary>
    public class DetailShopDrawing : ShopDrawing
    {
        /// <summary>
        /// WBP\ShopDrawingBackgrounds
        /// </summary>
        public string FileLocation { get; set; }

        /// <summary>
        /// User-provided text for the drawing.  If a callout is this string, the drawing is included as a callout only.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Some details belong to a framing systems.  This is the system description text.
        /// </summary>
        public string FramingSystemDescription { get; set; }

        /// <summary>
        /// No longer used.
        /// </summary>
        public DateTime LastReadFromDisk { get; set; }

        /// <summary>
        /// Height of this detail drawing.  This is only used to determine the location of the callout label below.
        /// </summary>
        public double Height { get; set; }
    }

    /// <summary>
    /// Class that encapsulates a shop drawing detail page.
    /// </summary>
    public class DetailShopDrawingPage : ShopDrawingPage
    {
        #region Constants

        // Space between detail and its callout label
        const double SpaceBetweenDetailAndCalloutLabel = 0.1;
        /// <summary>
        /// Drawing units per paper inch: 100 units equal one inch on the printed page.
        /// </summary>
        const int UNITS_PER_INCH_ON_PAPER = 100;

        #endregion
        /// <summary>
        /// Heading for the drawing
        /// </summary>
        public string SystemDescription { get; set; }

        /// <summary>
        /// Height of heading text for this drawing.  
        /// This is only used to determine the location of the details below it.
        /// </summary>
        public double HeadingTextHeight { get; set; }

        /// <summary>
        /// Print order for this page
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Global property override of the title block file path in the roaming user settings.
        /// If no file is specified, no title block is added.
        /// </summary>
        public string TitleBlockFilePath { get; set; }

        /// <summary>
        /// Special Description property that determines the PDF output in the print set report
        /// </summary>
        public override string Description
        {
            // Page 1 and any lower number print the bare heading; page 3 of "Storefront" prints
            // "Storefront p3".
            get
            {
                if (PageNumber > 1)
                {
                    // On pages after the first, a null SystemDescription yields a description such
                    // as " p2".
                    return SystemDescription + " p" + PageNumber;
                }

                return SystemDescription ?? "";
            }
        }

        /// <summary>
        /// Draws the CNC detail drawing and callout labels in ACAD coordinate space.
        /// Adds one or multiple pages to the layout.
        /// </summary>
        public override void DrawToLayout()
        {
            // The heading is drawn first, then the title block, then the details below the
            // heading.
            DrawDetailPageHeading(); // Actually, this is now a callout label.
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
            // A null path skips the title block; an empty string does not.
            if (TitleBlockFilePath == null)
            {
                return;
            }
        }
    }
}
