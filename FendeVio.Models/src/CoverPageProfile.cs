/*
 * CoverPageProfile stores one named cover page layout: its template bytes and file name,
 * attributes, image mappings, printer, paper size and orientation, and top margin.
 */
namespace FendeVio.Models
{
    public class CoverPageProfile : MongoModel
    {
        /// <summary>
        /// The parameterless constructor leaves both lists and all strings null, so code that reads
        /// them must handle null.
        /// </summary>
        public CoverPageProfile()
        {
        }

        public CoverPageProfile(
            string name,
            List<CoverPageAttribute> coverPageAttributes,
            byte[] coverPageTemplateBytes,
            string fileName,
            string printerName,
            string paperName,
            int paperWidth,
            int paperHeight,
            bool isLandscape,
            double topMargin,
            List<ImageMapping> imageMapping)
        {
            // A null attribute list becomes an empty list, so a profile built here never has a
            // null Attributes.
            Attributes = coverPageAttributes ?? new List<CoverPageAttribute>();
            Name = name;
            // The template array is stored by reference, so later changes to the caller's array
            // show through this property.
            CoverPageTemplateBytes = coverPageTemplateBytes;
            FileName = fileName;
            PrinterName = printerName;
            PaperName = paperName;
            PaperWidth = paperWidth;
            PaperHeight = paperHeight;
            IsLandscape = isLandscape;
            TopMargin = topMargin;
            // A null image mapping list becomes an empty list, the same as Attributes.
            ImageMapping = imageMapping ?? new List<ImageMapping>();
        }

        public string Name { get; set; }

        public string FileName { get; set; }

        public byte[] CoverPageTemplateBytes { get; set; }

        public List<CoverPageAttribute> Attributes { get; set; }

        public List<ImageMapping> ImageMapping { get; set; }

        public string PrinterName { get; set; }

        public string PaperName { get; set; }

        public int PaperWidth { get; set; }

        public int PaperHeight { get; set; }

        public bool IsLandscape { get; set; }

        public double TopMargin { get; set; }
    }
}
