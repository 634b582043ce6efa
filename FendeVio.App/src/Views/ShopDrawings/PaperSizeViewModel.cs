/*
 * Wraps a printing PaperSize for display, turning its width and height from hundredths of an inch
 * into inch strings with up to three decimals. Example: 850 by 1100 gives a Size of 8.5" x 11".
 */
using System.Drawing.Printing;

namespace FendeVio.App.Views.ShopDrawings
{
    public class PaperSizeViewModel : BindableBase
    {
        //100ths of an inch per inch
        private const int UNITS_PER_PRINTER_INCH = 100;

        public PaperSize PaperSize { get; private set; }
        public string WidthInInches => string.Format("{0:0.###}", PaperSize.Width / (double) UNITS_PER_PRINTER_INCH);

        public string HeightInInches => string.Format("{0:0.###}", PaperSize.Height / (double) UNITS_PER_PRINTER_INCH);
        public string PaperName => PaperSize.PaperName;

        public string Size => this.WidthInInches + "\" x " + this.HeightInInches + "\"";

        public PaperSizeViewModel(PaperSize paperSize)
        {
            PaperSize = paperSize;
        }
    }
}
