/*
 * Wraps a printer paper size for display, giving its name and its width and height in inches.
 */
using System;
using System.Drawing.Printing;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class PaperSizeViewModel : BindableBase
    {
        public PaperSize PaperSize { get; private set; }

        /// <summary>
        /// PaperSize reports Width and Height in hundredths of an inch, so 850 by 1100 becomes 8.5
        /// by 11.
        /// </summary>
        private const int UNITS_PER_PRINTER_INCH = 100;

        public string WidthInInches { get { return String.Format("{0:0.###}", (((double)PaperSize.Width) / UNITS_PER_PRINTER_INCH)); } }
        public string HeightInInches { get { return String.Format("{0:0.###}", (((double)PaperSize.Height) / UNITS_PER_PRINTER_INCH)); } }

        public string PaperName { get { return PaperSize.PaperName; } }

        /// <summary>
        /// With those numbers, the result reads 8.5" x 11".
        /// </summary>
        public string Size { get { return WidthInInches + "\" x " + HeightInInches + "\""; } }
        public PaperSizeViewModel(PaperSize paperSize)
        {
            this.PaperSize = paperSize;
        }
    }
}
